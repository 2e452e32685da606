/*
 * Builds AngularJS ng-class attribute text that marks a field in the import comparison view as
 * differing between the two compared sides. In "Edit" mode the class depends on a comparison made
 * per item. In any other mode the field is always marked as a difference.
 */
using System.Web.Mvc;

using Gallerel.WebClient.Models;

namespace Gallerel.WebClient.Extensions
{
    public static class ImportComparerViewModelExtension
    {
        public static MvcHtmlString AddNgClassDiffString(this ImportComparerViewModel model, string property)
        {
            // With ThisName "NewData", OtherName "Old" and property "Name", this gives 'diff' when
            // item.NewData.Name != item.Old.Name. It also gives 'modified' when
            // item['NewDataCopy'].Name differs from item.NewData.Name.
            if (model.Type == "Edit")
                return new MvcHtmlString($" ng-class=\"{{'diff':item.{model.ThisName}.{property} != item.{model.OtherName}.{property}{(model.ThisName == "NewData" ? $", 'modified':item['{model.ThisName}Copy'].{property} != item.{model.ThisName}.{property}" : "")}}}\"");
            else
                return new MvcHtmlString($" ng-class=\"{{'diff':true}}\"");

        }

        public static MvcHtmlString AddNgClassDiffMultiSelect2(this ImportComparerViewModel model, string property)
        {
            if (model.Type == "Edit")
                return new MvcHtmlString($" ng-class=\"{{'diff':diffmultiselect2(item.{property}{model.ThisName} , item.{property}{model.OtherName})}}\"");
            else
                return new MvcHtmlString($" ng-class=\"{{'diff':true}}\"");

        }
    }
}
