using System.Collections.Generic;
using System.ComponentModel;

namespace Gallerel.WebAPI.DTOs.MonitorViews
{
    /*
    {
      "IncludeDeleted": false,
      "StatusCode": 0,
      "IntegrationId": 0,
      "ByRole": false,
      "OrderBy": "string",
      "NumberOfItems": 0,
      "Page": 0,
      "Filter": "string",
      "BasicModel": false
    }
     */

    /// <summary>
    /// Class for forming a list call to Monitor Views endpoint.
    /// </summary>
    public class MonitorViewsListDTO
    {
        /// <summary>
        /// Default value is FALSE.
        /// </summary>
        [DefaultValue(false)]
        public bool IncludeDeleted { get; set; } = false;

        /// <summary>
        /// Filter on status code
        /// </summary>
        public int? StatusCode { get; set; }

        /// <summary>
        /// Filter on Business Integration
        /// </summary>
        public int? IntegrationId { get; set; }

        /// <summary>
        /// ByRole user Switch ON
        /// </summary>
        [DefaultValue(false)]
        public bool ByRole { get; set; } = false;

        /// <summary>
        /// How to order the List - For instance MonitorViews.IntegrationId ASC
        /// </summary>
        public string OrderBy { get; set; }

        /// <summary>
        /// Total number control per call
        ///
        /// -1 Get all in one call
        /// </summary>
        [DefaultValue(25)]
        public int NumberOfItems { get; set; } = 25;

        /// <summary>
        /// Page number
        ///
        /// -1 = Not in use
        /// </summary>
        [DefaultValue(1)]
        public int Page { get; set; } = 1;

        /// <summary>
        /// Generic filter
        /// </summary>
        [DefaultValue("")]
        public string Filter { get; set; } = string.Empty;

        /// <summary>
        /// Default value is TRUE - Only Basic Model is returned.
        /// </summary>
        [DefaultValue(true)]
        public bool BasicModel { get; set; } = true;
    }
}
