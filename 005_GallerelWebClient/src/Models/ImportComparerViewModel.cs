/*
 * Carries the two names being compared for one type in an import comparison, plus lock, edit and
 * after-import flags.
 */
namespace Gallerel.WebClient.Models
{
    public class ImportComparerViewModel
    {
        public string Type { get; set; }
        public string ThisName { get; set; }
        public string OtherName { get; set; }
        public bool Locked { get; set; }
        public bool IsEdit { get; set; }
        public bool IsAfterImport { get; set; }
    }
}
