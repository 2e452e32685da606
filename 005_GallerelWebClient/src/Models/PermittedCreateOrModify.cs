namespace Gallerel.WebClient.Models
{
    using System.Web;
    using System.Web.Mvc;

    /// <summary>
    /// Permitted create or modify.
    /// </summary>
    public class PermittedCreateOrModify
    {
        /// <summary>
        /// These hold the Angular expressions as set. The public getters hide them behind
        /// permission checks, but the Ng* attribute builders read the fields directly.
        /// </summary>
        string ngShowCreate;
        string ngShowModify;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is permitted create.
        /// </summary>
        public bool IsPermittedCreate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is permitted modify.
        /// </summary>
        public bool IsPermittedModify { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is not permitted.
        /// </summary>
        public bool NotPermitted
        {
            get
            {
                // True only when neither create nor modify is permitted. It is not the negation of
                // IsPermitted, which needs both.
                return !this.IsPermittedCreate && !this.IsPermittedModify;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is permitted.
        /// </summary>
        public bool IsPermitted
        {
            get
            {
                // Requires both permissions. Having only one of them is handled by the
                // expression-based branches below.
                return this.IsPermittedCreate && this.IsPermittedModify;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is permitted create or modify.
        /// </summary>
        public bool IsPermittedCreateOrModify
        {
            get
            {
                return this.IsPermittedCreate || this.IsPermittedModify;
            }
        }

        /// <summary>
        /// Gets or sets the ng show create.
        /// </summary>
        public string NgShowCreate
        {
            get
            {
                // With no create permission, the literal Angular expression "false" is returned
                // instead of the stored one.
                if (this.IsPermittedCreate)
                {
                    return this.ngShowCreate;
                }
                else
                {
                    return "false";
                }
            }

            set
            {
                this.ngShowCreate = value;
            }
        }

        /// <summary>
        /// Gets or sets the ng show modify.
        /// </summary>
        public string NgShowModify
        {
            get
            {
                // With no modify permission, the literal Angular expression "false" is returned
                // instead of the stored one.
                if (this.IsPermittedModify)
                {
                    return this.ngShowModify;
                }
                else
                {
                    return "false";
                }
            }

            set
            {
                this.ngShowModify = value;
            }
        }

        /// <summary>
        /// Gets the ng disabled.
        /// </summary>
        public MvcHtmlString NgDisabled
        {
            get
            {
                // The checks run in order: both permissions first, then create, then modify, and
                // finally a blocked default. Swapping the two single checks changes nothing,
                // because reaching them means only one permission is held.
                if (this.IsPermitted)
                {
                    return MvcHtmlString.Empty; // inget css-klass då resurs ska ENABLED.
                }

                if (this.IsPermittedCreate)
                {
                    // With create only, the control is disabled whenever the create expression is
                    // false, e.g. "isNew" gives ng-disabled="!isNew".
                    return MvcHtmlString.Create("ng-disabled=\"!" + this.ngShowCreate + "\"");
                }

                if (this.IsPermittedModify)
                {
                    return MvcHtmlString.Create("ng-disabled=\"!" + this.ngShowModify + "\"");
                }

                // som default vill vi disablea.
                return MvcHtmlString.Create("ng-disabled=\"true\"");
            }
        }

        /// <summary>
        /// Gets the ng disabled for select2.
        /// </summary>
        public MvcHtmlString NgDisabledSelect2
        {
            get
            {
                // The logic is the same as NgDisabled and is kept separate so select2 controls can
                // change on their own.
                if (this.IsPermitted)
                {
                    return MvcHtmlString.Empty; // inget css-klass då resurs ska ENABLED.
                }

                if (this.IsPermittedCreate)
                {
                    return MvcHtmlString.Create("ng-disabled=\"!" + this.ngShowCreate + "\"");
                }

                if (this.IsPermittedModify)
                {
                    return MvcHtmlString.Create("ng-disabled=\"!" + this.ngShowModify + "\"");
                }

                // som default vill vi disablea.
                return MvcHtmlString.Create("ng-disabled=\"true\"");
            }
        }

        /// <summary>
        /// Gets the ng hide.
        /// </summary>
        public MvcHtmlString NgHide
        {
            get
            {
                // With both permissions, no attribute is written and the element is always shown.
                if (this.IsPermitted)
                {
                    return MvcHtmlString.Empty; // inget css-klass då resurs ska ENABLED.
                }

                if (this.IsPermittedCreate)
                {
                    return MvcHtmlString.Create("ng-hide=\"!" + this.ngShowCreate + "\"");
                }

                if (this.IsPermittedModify)
                {
                    return MvcHtmlString.Create("ng-hide=\"!" + this.ngShowModify + "\"");
                }

                // som default vill vi dölja.
                return MvcHtmlString.Create("ng-hide=\"true\"");
            }
        }

        /// <summary>
        /// Gets the ng show created or modified (or one of them).
        /// </summary>
        public MvcHtmlString NgShowCreatedOrModify
        {
            get
            {
                // This is built from the permission-aware getters, so a missing permission gives
                // "false". An
                // expression that was never set is concatenated as empty, e.g. ng-show=" || x".
                return MvcHtmlString.Create("ng-show=\"" + this.NgShowCreate + " || " + this.NgShowModify + "\"");
            }
        }

        /// <summary>
        /// Gets the ng show.
        /// </summary>
        public MvcHtmlString NgShow
        {
            get
            {
                // claims säger att resursen ska ENABLED.
                if (this.IsPermitted)
                {
                    return MvcHtmlString.Empty; // inget css-klass då resurs ska ENABLED.
                }

                if (this.IsPermittedCreate)
                {
                    return MvcHtmlString.Create("ng-show=\"" + this.ngShowCreate + "\"");
                }

                if (this.IsPermittedModify)
                {
                    return MvcHtmlString.Create("ng-show=\"" + this.ngShowModify + "\"");
                }

                return MvcHtmlString.Create("ng-show=\"false\"");
            }
        }

        /// <summary>
        /// Gets the ng if.
        /// </summary>
        public MvcHtmlString NgIf
        {
            get
            {
                // claims säger att resursen ska ENABLED.
                if (this.IsPermitted)
                {
                    return MvcHtmlString.Empty; // inget css-klass då resurs ska ENABLED.
                }

                if (this.IsPermittedCreate)
                {
                    return MvcHtmlString.Create("ng-if=\"" + this.ngShowCreate + "\"");
                }

                if (this.IsPermittedModify)
                {
                    return MvcHtmlString.Create("ng-if=\"" + this.ngShowModify + "\"");
                }

                return MvcHtmlString.Create("ng-if=\"false\"");
            }
        }

        /// <summary>
        /// Gets the ng disabled attribute combined with an angular parameter.
        /// </summary>
        /// <param name="angularParameter">The angular parameter.</param>
        /// <returns>MvcHtmlString.</returns>
        internal MvcHtmlString NgDisabledParameter(string angularParameter)
        {
            // With full permission only the caller's own condition decides. Otherwise it is OR-ed
            // with the negated permission expression. The fallback disables the control no matter
            // what the parameter is.
            if (this.IsPermitted)
            {
                // angularParameter is placed inside the double-quoted attribute as given, so it
                // must not contain double quotes.
                return MvcHtmlString.Create("ng-disabled=\"" + angularParameter + "\"");
            }

            if (this.IsPermittedCreate)
            {
                return MvcHtmlString.Create("ng-disabled=\"" + angularParameter + " || !" + this.ngShowCreate + "\"");
            }

            if (this.IsPermittedModify)
            {
                return MvcHtmlString.Create("ng-disabled=\"" + angularParameter + " || !" + this.ngShowModify + "\"");
            }

            // som default vill vi disablea.
            return MvcHtmlString.Create("ng-disabled=\"true\"");
        }

        /// <summary>
        /// Gets the ng disabled attribute for select2 combined with an angular parameter.
        /// </summary>
        /// <param name="angularParameter">The angular parameter.</param>
        /// <returns>MvcHtmlString.</returns>
        internal MvcHtmlString NgDisabledSelect2Parameter(string angularParameter)
        {
            // This mirrors NgDisabledParameter so that select2 controls can change on their own.
            if (this.IsPermitted)
            {
                return MvcHtmlString.Create("ng-disabled=\"" + angularParameter + "\"");
            }

            if (this.IsPermittedCreate)
            {
                return MvcHtmlString.Create("ng-disabled=\"" + angularParameter + " || !" + this.ngShowCreate + "\"");
            }

            if (this.IsPermittedModify)
            {
                return MvcHtmlString.Create("ng-disabled=\"" + angularParameter + " || !" + this.ngShowModify + "\"");
            }

            // som default vill vi disablea.
            return MvcHtmlString.Create("ng-disabled=\"true\"");
        }
    }
}
