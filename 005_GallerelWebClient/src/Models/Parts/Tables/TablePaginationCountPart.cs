/*
 * Holds a table's pagination count, with singular and plural item names, a margin class and the
 * names of the Angular pagination and table parameters.
 */
using System.Web;

namespace Gallerel.WebClient.Models.Parts.Tables
{
    public class TablePaginationCountPart
    {
        public TablePaginationCountPart(string singular)
        {
            // Appends s, so "item" becomes "items". Pass both forms for irregular plurals.
            Singular = singular;
            Plural = singular + "s";
        }

        public TablePaginationCountPart(string singular, string plural)
        {
            this.Singular = singular;
            this.Plural = plural;
        }

        public string Margin { get; set; } = "my-2";
        public string NgModel { get; set; } = "pagination";
        public string NgTable { get; set; } = "tableParams";

        public string Singular { get; set; }
        public string Plural { get; set; }
    }
}
