/*
 * Status flag with a message; a separate type from System.Web.Mvc.JsonResult.
 */
namespace Gallerel.WebClient.Models
{
    public class JsonResult
	{
		public bool Status { get; set; }
		public string Message { get; set; }
	}
}
