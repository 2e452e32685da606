/*
 * Returns a partial view of one user notification fetched from the API by id. Any failure still
 * renders the partial, with the notification's id and content cleared, after the cause is logged.
 * A protocol error adds the HTTP status code and description to the logged message.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Web.Mvc;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Model.Config;
using log4net;

namespace Gallerel.WebClient.Controllers
{
	[RoutePrefix("UserNotifications")]
	public class UserNotificationsController : BaseController
	{
		/// <summary>
		/// Holds the same string as the RoutePrefix attribute; changing one without the other lets
		/// them diverge.
		/// </summary>
		internal static string RoutePrefix = "UserNotifications";
		private static readonly ILog _log = LogManager.GetLogger("Gallerel Web Client - User Notifications");

		[Route("{id}/View")]
		public async Task<ActionResult> View(int id)
		{
			var userNotification = new UserNotification();
			try
			{
				var userNotificationsTask = GetDataAsAsync($"api/UserNotifications/{id}");
				// Awaiting WhenAll on the single task ensures it has completed, so the later
				// Result read does not block.
				await Task.WhenAll(userNotificationsTask);
				userNotification = userNotificationsTask.Result.ToObject<UserNotification>();
			}
			catch (WebException wex)
			{
				// The partial is still rendered below, but with no id or content.
				userNotification.UserNotificationId = null;
				userNotification.Content = null;

				var message = $"Failed to get User notification with Id: {id}";

				if (wex.Status == WebExceptionStatus.ProtocolError)
				{
					var response = wex.Response as HttpWebResponse;
					if (response != null)
					{
						// A 403 response additionally logs the numeric status and its description
						// at debug level.
						if (HttpStatusCode.Forbidden == response.StatusCode)
						{
							_log.Debug((int)response.StatusCode);
							_log.Debug(response.StatusDescription);

							_log.Error($"{response.StatusCode}");
						}
						message =
							$"Failed to get User Notification with Id: {id}. Resposne Status Code:{response.StatusCode}, Status Description: {response.StatusDescription}";
					}
				}

				_log.Error(message, wex);
			}
			catch (Exception ex)
			{
				userNotification.UserNotificationId = null;
				userNotification.Content = null;

				_log.Error($"Failed to get User notification with Id: {id}", ex);
			}

			return PartialView(userNotification);
		}
	}
}
