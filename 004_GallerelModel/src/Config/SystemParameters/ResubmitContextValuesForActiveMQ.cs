/*
 * Holds message type ids, a regular expression and a group number. The example pattern has one
 * capture group, which matches the example KeyGroup of 1.
 */
using System.Collections.Generic;

namespace Gallerel.Model.Config.SystemParameters;

public class ResubmitContextValuesForActiveMQ
{
    /// <example>
    /// "30, 600, 1234"
    /// </example>
    public List<int> MessageTypeIds { get; set; }


    /// <example>
    ///     <![CDATA[JMSDestination[:<\s]*[Qu]*eue:\/\/(.*?)[<]]]>
    /// </example>
    public string KeyRegEx { get; set; }


    /// <example>
    /// 1
    /// </example>
    public int KeyGroup { get; set; }
}
