using IBSS.Libraries.Models.Generic.Metrics.Colors;
using System.Collections.Generic;

namespace IBSS.Libraries.Models.Generic.Metrics.DataSet
{
    /// <summary>
    /// A series of whole numbers of a bar chart, with its label and color.
    /// </summary>
    public class BarLongDataSet
    {
        public string label { get; set; }

        public List<long> data { get; set; }

        public string backgroundColor { get; set; }

        public string borderColor { get; set; }

        /// <summary>
        /// Takes the palette's current color.
        /// </summary>
        public void SetColor(ColorPallet colorPallet)
        {
            backgroundColor = colorPallet.Current;
            borderColor = colorPallet.Current;
        }
    }
}
