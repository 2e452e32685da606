/*
 * Hands out the colors of a fixed palette in turn for chart data sets. MoveNext advances a
 * counter, and Current maps that counter into the palette with a remainder, so after the last
 * color the first comes again.
 */
using System.Collections.Generic;

namespace IBSS.Libraries.Models.Generic.Metrics.Colors
{
    /// <summary>
    /// Hands out the colors of a palette in turn, starting again after the last.
    /// </summary>
    public class ColorPallet
    {
        /// <summary>
        /// The StockExchangeMix33 palette holds 33 colors. A palette value with no entry here makes
        /// the constructor throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<GallerelColor, string[]> Palettes = new Dictionary<GallerelColor, string[]>
        {
            {
                GallerelColor.StockExchangeMix33, new[]
                {
                    "#1f77b4", "#ff7f0e", "#2ca02c", "#d62728", "#9467bd", "#8c564b", "#e377c2", "#7f7f7f", "#bcbd22", "#17becf", "#393b79",
                    "#637939", "#8c6d31", "#843c39", "#7b4173", "#3182bd", "#e6550d", "#31a354", "#756bb1", "#636363", "#6baed6", "#fd8d3c",
                    "#74c476", "#9e9ac8", "#969696", "#9ecae1", "#fdae6b", "#a1d99b", "#bcbddc", "#bdbdbd", "#c6dbef", "#fdd0a2", "#c7e9c0"
                }
            }
        };

        private readonly string[] _colors;
        /// <summary>
        /// The counter starts before the first color, so MoveNext must be called before Current is
        /// read; at -1 the remainder is -1 and indexing throws.
        /// </summary>
        private int _index = -1;

        public ColorPallet(GallerelColor palette)
        {
            _colors = Palettes[palette];
        }

        /// <summary>
        /// The color after MoveNext.
        /// </summary>
        public string Current => _colors[_index % _colors.Length];

        /// <summary>
        /// MoveNext always returns true, so it never signals an end. After 34 calls _index is 33,
        /// and 33 % 33 wraps back to the first color.
        /// </summary>
        public bool MoveNext()
        {
            _index++;
            return true;
        }
    }
}
