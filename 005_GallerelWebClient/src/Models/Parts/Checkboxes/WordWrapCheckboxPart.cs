/*
 * Settings for a word-wrap checkbox whose values fall back to defaults when left blank. Id is
 * generated once from a shared counter and then kept, DisplayName defaults to "Word wrap" and
 * NgModel to "lineWrapping". NgInit emits an ng-init assignment only when InitValue is set.
 */
#region Imports

using System.Web.Mvc;

#endregion

namespace Gallerel.WebClient.Models.Parts.Checkboxes
{
    public class WordWrapCheckboxPart
    {
        private string _internalId;
        public string Id
        {
            get
            {
                // A null or whitespace id is replaced on read and stored, so repeated reads return
                // the same id; setting it blank makes the next read generate a new one.
                if (string.IsNullOrWhiteSpace(_internalId))
                {
                    _internalId = string.Format("WordWrap{0}", Filters.SingletonId.Instance.GetNext());
                }

                return _internalId;
            }

            set
            {
                _internalId = value;
            }
        }
        public bool HideLabelText;
        private string _displayName;
        public string DisplayName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_displayName))
                {
                    _displayName = "Word wrap";
                }

                return _displayName;
            }

            set
            {
                _displayName = value;
            }
        }

        private string ngModel;
        public virtual string NgModel
        {
            get
            {
                // Unlike Id and DisplayName, this fallback is returned without being stored, and
                // the property is virtual so a subclass can override it.
                if (!string.IsNullOrWhiteSpace(ngModel))
                {
                    return ngModel;
                }

                return "lineWrapping";
            }

            set
            {
                ngModel = value;
            }

        }
        public bool? InitValue { get; set; }
        public MvcHtmlString NgInit
        {
            get
            {
                // Example: InitValue false with the default model gives
                // ng-init="lineWrapping=false"; a null InitValue gives an empty string.
                if (InitValue != null)
                {
                    string value = InitValue.Value ? "true" : "false";
                    return new MvcHtmlString("ng-init=\"" + NgModel + "=" + value + "\"");
                }

                return MvcHtmlString.Empty;
            }

        }
    }
}
