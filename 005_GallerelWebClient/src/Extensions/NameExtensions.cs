using Gallerel.Model.Config;
using Gallerel.Model.Log;
using Gallerel.WebClient.Helpers;

namespace Gallerel.WebClient.Extensions
{
    /// <summary>
    /// The processing state's and direction's text and icon (of NameHelper and HtmlExtensions) as
    /// extensions of their values.
    /// </summary>
    public static class NameExtensions
    {
        public static string GetProcessingStateText(this ProcessingState processingState) => NameHelper.GetProcessingStateText(processingState);

        public static string GetProcessingStateIcon(this ProcessingState processingState) => NameHelper.GetProcessingStateIcon(processingState);

        public static string GetDirectionText(this Direction direction) => NameHelper.GetDirectionText(direction);

        public static string GetDirectionIcon(this Direction direction) => HtmlExtensions.GetDirectionIcon(direction);
    }
}
