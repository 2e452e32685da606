/*
 * Keeps an integration landscape's layout as a JSON string in Positions and converts it to and
 * from a list of IntegrationLandscapePosition. SetPositions serializes the list. TryGetPositions
 * first tries a strict deserialize, and if that throws, it walks the JSON by hand to accept
 * another shape, which may name sizes "width" and "height" and give coordinates as strings such as
 * "120px". TryGetIntValueFromString parses those strings for the fallback.
 */
using IBSS.Libraries.Common.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;
using System.Text.RegularExpressions;

namespace Gallerel.Model.Config
{
    [Serializable()]
    public class IntegrationLandscape : ConfigActiveDeletedItem
    {

        public IntegrationLandscape()
        {
            // New landscapes start active; IsActive is inherited from the base class.
            IsActive = true;
        }

        public int? IntegrationLandscapeId { get; set; }

        public IntegrationLandscapeDisplayMode DisplayMode { get; set; }

        /// <summary>
        /// JSON array of positions, written by SetPositions and read by TryGetPositions.
        /// </summary>
        public string Positions { get; set; }

        public Integration Integration { get; set; }


        /// <summary>
        /// Sets the Integration Landscape Positions as Json string
        /// </summary>
        /// <param name="integrationLandscapePositions"></param>
        /// <returns></returns>
        public bool SetPositions(List<IntegrationLandscapePosition> integrationLandscapePositions)
        {
            try
            {
                // Null Height, Width and Properties are left out by DefaultValueHandling.Ignore,
                // so a position with id 3, x 10 and y 20 and no sizes is written with only id,
                // type, x and y.
                this.Positions = JsonConvert.SerializeObject(integrationLandscapePositions);

                return true;
            }
            catch
            {
                // On any serialization exception Positions keeps its previous value and false is
                // returned.
                return false;
            }
        }

        /// <summary>
        /// Gets the Integration Landscape Positions
        /// </summary>
        /// <returns></returns>
        public bool TryGetPositions(out List<IntegrationLandscapePosition> integrationLandscapePositions)
        {
            try
            {
                // With MissingMemberHandling.Error, any member not mapped on
                // IntegrationLandscapePosition, such as "width", makes this throw. A string like
                // "10px" where an int is expected also throws. Either case sends control to the
                // fallback below.
                integrationLandscapePositions = JsonConvert.DeserializeObject<List<IntegrationLandscapePosition>>(this.Positions, new JsonSerializerSettings { MissingMemberHandling = MissingMemberHandling.Error });

                return true;
            }
            catch (Exception)
            {
                try // Trying to read old structure with JArray..
                {
                    // Results go into a local list and reach the out parameter only after the
                    // whole array is read, so a failed read never hands back a partial list.
                    List<IntegrationLandscapePosition> l_integrationLandscapePositions = new List<IntegrationLandscapePosition>();

                    // The top level must be a JSON array; if it is not, JArray.Parse throws and
                    // the method ends with false.
                    JArray items = JArray.Parse(this.Positions);

                    foreach (JToken item in items)
                    {
                        // Empty and non-object elements are skipped, so the result can hold fewer
                        // entries than the array.
                        if (item.HasValues && (item.Type == JTokenType.Object))
                        {
                            // Members absent from the object keep their defaults: 0 for Id, Left
                            // and Top, and null for Height, Width and Properties.
                            IntegrationLandscapePosition? integrationLandscapePosition = new IntegrationLandscapePosition();

                            // HasValues was checked above, so First is non-null here and the
                            // do-while can use it before its first test.
                            var child = item.First;

                            do
                            {
                                if (child.Type == JTokenType.Property)
                                {
                                    var property = (JProperty)child;

                                    if (property.HasValues)
                                    {
                                        // Names are matched through Strings.Compare. Unrecognised
                                        // names are ignored, and a later duplicate name overwrites
                                        // the earlier value.
                                        if (Strings.Compare(property.Name, "id"))
                                        {
                                            if (property.Value.Type == JTokenType.Integer)
                                                integrationLandscapePosition.Id = (int)property.Value;
                                        }
                                        else if (Strings.Compare(property.Name, "type"))
                                        {
                                            // The integer is cast straight to RepositoryTypes with
                                            // no range check.
                                            if (property.Value.Type == JTokenType.Integer)
                                                integrationLandscapePosition.Type = (RepositoryTypes)(int)property.Value;
                                        }
                                        else if (Strings.Compare(property.Name, "x"))
                                        {
                                            // A coordinate is accepted either as an integer or as
                                            // a string starting with an integer, so "-15px" gives
                                            // -15. Other token types, such as a float, leave Left
                                            // unchanged.
                                            if (property.Value.Type == JTokenType.String)
                                            {
                                                if (TryGetIntValueFromString((string)property.Value, out int l_x))
                                                    integrationLandscapePosition.Left = l_x;
                                            }
                                            else if (property.Value.Type == JTokenType.Integer)
                                                integrationLandscapePosition.Left = (int)property.Value;
                                        }
                                        else if (Strings.Compare(property.Name, "y"))
                                        {
                                            if (property.Value.Type == JTokenType.String)
                                            {
                                                if (TryGetIntValueFromString((string)property.Value, out int l_y))
                                                    integrationLandscapePosition.Top = l_y;
                                            }
                                            else if (property.Value.Type == JTokenType.Integer)
                                                integrationLandscapePosition.Top = (int)property.Value;
                                        }
                                        else if (Strings.Compare(property.Name, "width"))
                                        {
                                            // In this shape sizes are read from "width" and
                                            // "height", while the strict form maps Width and
                                            // Height to "w" and "h".
                                            if (property.Value.Type == JTokenType.String)
                                            {
                                                if (TryGetIntValueFromString((string)property.Value, out int l_width))
                                                    integrationLandscapePosition.Width = l_width;
                                            }
                                            else if (property.Value.Type == JTokenType.Integer)
                                                integrationLandscapePosition.Width = (int)property.Value;
                                        }
                                        else if (Strings.Compare(property.Name, "height"))
                                        {
                                            if (property.Value.Type == JTokenType.String)
                                            {
                                                if (TryGetIntValueFromString((string)property.Value, out int l_height))
                                                    integrationLandscapePosition.Height = l_height;
                                            }
                                            else if (property.Value.Type == JTokenType.Integer)
                                                integrationLandscapePosition.Height = (int)property.Value;
                                        }
                                        else if (Strings.Compare(property.Name, "properties"))
                                        {
                                            // Properties are expected as an array of single-key
                                            // objects, so [{"color":"red"},{"size":"2"}] becomes
                                            // color→red and size→2. Only the first key of each
                                            // object is taken, and a non-array value yields an
                                            // empty dictionary.
                                            if (property.Value.HasValues)
                                            {
                                                integrationLandscapePosition.Properties = new Dictionary<string, string>();

                                                var childProperty = property.Value.First;

                                                do
                                                {
                                                    if (childProperty.Type == JTokenType.Object)
                                                    {
                                                        var childPropertyObject = (JObject)childProperty;

                                                        if (childPropertyObject.HasValues)
                                                        {
                                                            var firstChildItem = childPropertyObject.First;

                                                            if (firstChildItem.Type == JTokenType.Property)
                                                            {
                                                                var firstChildProperty = (JProperty)firstChildItem;

                                                                // Dictionary.Add throws on a repeated key; that
                                                                // exception reaches the outer catch, and the whole
                                                                // read returns false with a null list.
                                                                integrationLandscapePosition.Properties.Add(firstChildProperty.Name, (string)firstChildProperty.Value);
                                                            }
                                                        }
                                                    }

                                                    childProperty = childProperty.Next;
                                                } while (childProperty != null);
                                            }
                                        }
                                    }
                                }

                                child = child.Next;
                            } while (child != null);

                            // Every object element produces a position, even one where no property
                            // matched.
                            l_integrationLandscapePositions.Add(integrationLandscapePosition);
                        }
                    }

                    integrationLandscapePositions = l_integrationLandscapePositions;

                    return true;
                }
                catch (Exception)
                {
                }

                // Reached only when the fallback also threw, so both passes failing gives false
                // and a null list.
                integrationLandscapePositions = null;
                return false;
            }
        }

        static bool TryGetIntValueFromString(string strValue, out int result)
        {
            // The pattern is anchored only at the start: "12.5px" yields 12 and "40 px" yields 40,
            // while "auto" or " 10" with a leading space do not match.
            Match l_match = Regex.Match(strValue, @"^(?<value>-{0,1}\d+)(px){0,1}");
            if (l_match.Success)
            {
                // int.Parse throws on digit runs beyond the int range; inside TryGetPositions that
                // exception is caught and the read returns false.
                result = int.Parse(l_match.Groups["value"].Value);
                return true;
            }
            else
                result = 100;

            // The 100 placed in result on no match goes unused, because each caller here assigns
            // only when this returns true.
            return false;
        }

        /// <summary>
        /// Gets the item identifier.
        /// </summary>
        /// <returns></returns>
        public override int? GetItemId()
        {
            return this.IntegrationLandscapeId;
        }


        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.IntegrationLandscape;
        }

    }

    /// <summary>
    /// Position and size of one item on the landscape. Its JSON names are id, type, x, y, h, w and
    /// properties, and these are the only members the strict read in TryGetPositions accepts.
    /// </summary>
    public class IntegrationLandscapePosition
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("type")]
        public RepositoryTypes Type { get; set; }
        [JsonProperty("x")]
        public int Left { get; set; }
        [JsonProperty("y")]
        public int Top { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore, PropertyName = "h")]
        public int? Height { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore, PropertyName = "w")]
        public int? Width { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore, PropertyName = "properties")]
        public Dictionary<string, string> Properties { get; set; }
    }
}
