/*
 * Action filter that checks, before each action, that the product key and customer name stored as
 * system parameters in the config database form a valid serial key. Branding details are loaded
 * first and only supply names and a support address for error texts. Every failure leaves as a
 * ProductKeyInvalidException, which ExceptionHandlerFilter maps to 426 Upgrade Required.
 */
using System;
using System.Configuration;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using IBSS.Libraries.Common.ProductSecurity;
using IBSS.Libraries.Core;
using Gallerel.Model.Config.Permissions;
using IBSS.Libraries.Models.Generic.ProductSecurity;
using Gallerel.WebApi.Exceptions;
using Gallerel.WebApi.Helper;
using Gallerel.Model.Api.v4.Branding;

namespace Gallerel.WebApi.Filters
{
    public class ProductKeyFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            // This lookup runs on every request and sits outside both try blocks, so a missing
            // connection string entry does not become a ProductKeyInvalidException.
            string connString = ConfigurationManager.ConnectionStrings["GallerelConfigDatabase"].ConnectionString;

            // Overridable Product name
            BrandingDetails details = null;

            // Branding failures are swallowed; details stays null and the built-in names are used
            // instead.
            try
            {
                details = BrandingPluginHelper.GetBrandingDetails(connString);
            }
            catch
            {
            }

            try
            {
                // Any failure from here on, such as a database error or missing identity, is
                // caught below and replaced by a generic message.
                var systemParameterManager = new SystemParameterManager(connString, actionContext.RequestContext.Principal.Identity.Name);

                // Need to check organization wide settings for product key!
                var productKey = systemParameterManager.GetByKey(SystemParameterKeys.ProductKey).Value;
                var customerName = systemParameterManager.GetByKey(SystemParameterKeys.CustomerName).Value;

                // VerifyKey is tried with 3 and, only if that fails, with 1. The second result
                // replaces the first, so the messages below read its Type and ExpirationDate.
                SerialKey serialKey = SerialKeyVerification.VerifyKey(3, customerName, productKey);

                if (!serialKey.IsValid)
                {
                    serialKey = SerialKeyVerification.VerifyKey(1, customerName, productKey);
                }

                if (!serialKey.IsValid)
                {
                    // Check if the basic stuff is fine!
                    if (string.IsNullOrWhiteSpace(productKey))
                    {
                        throw new ProductKeyInvalidException("Your product key is not set in the Gallerel Config Database, please set the System Parameter " + SystemParameterKeys.ProductKey);
                    }

                    if (string.IsNullOrWhiteSpace(customerName))
                    {
                        throw new ProductKeyInvalidException("Your customer name is not set in the Gallerel Config Database, please set the System Parameter " + SystemParameterKeys.CustomerName);
                    }

                    // An ExpirationDate of DateTime.MinValue skips the expiry messages and ends in
                    // the generic invalid-key exception.
                    if (serialKey.ExpirationDate != DateTime.MinValue)
                    {
                        if (serialKey.Type == SerialKeyType.LicenseTrial
                            || serialKey.Type == SerialKeyType.LicenseRental
                            || serialKey.Type == SerialKeyType.DeveloperTrial
                            )
                        {
                            string companyName = "Gallerel";
                            string supportSendBugReport = "info@vendor.example";
                            string supportUrl = "portal.vendor.example";

                            if (details != null)
                            {
                                // E-post!
                                companyName = details.CompanyName;
                                supportSendBugReport = details.SupportSendBugReport;
                                // For example, "mailto:help" splits into "" and "help", and index
                                // 1 keeps "help".
                                if (supportSendBugReport.StartsWith("mailto:"))
                                {
                                    supportSendBugReport = supportSendBugReport.Split(new string[] { "mailto:" }, StringSplitOptions.None)[1]; // not the 0, a bug in the Api field!!
                                }
                            }

                            // Rental and developer keys point to the support URL, which branding
                            // never overrides; a trial key points to the company name and support
                            // address.
                            if (serialKey.Type == SerialKeyType.LicenseRental
                            || serialKey.Type == SerialKeyType.DeveloperTrial)
                            {
                                string serialType = "rental";
                                if (serialKey.Type == SerialKeyType.DeveloperTrial)
                                {
                                    serialType = "developer";
                                }

                                throw new ProductKeyInvalidException("Your " + serialType + " product key has expired UTC " + string.Format("{0:u}", serialKey.ExpirationDate) + ". Visit " + supportUrl + " to issue a new product key."); // E-post
                            }
                            else
                            {
                                throw new ProductKeyInvalidException("Your trial product key has expired UTC " + string.Format("{0:u}", serialKey.ExpirationDate) + ". Contact " + companyName + " " + supportSendBugReport + " to order a full or rental license of the product."); // E-post
                            }
                        }
                    }

                    throw new ProductKeyInvalidException("Your product key is invalid. Verify that the Customer Name and Product Key is properly configured.");
                }
            }
            catch (ProductKeyInvalidException)
            {
                // Rethrows the specific message unchanged, so the catch-all below only wraps other
                // failures.
                throw;
            }
            catch
            {
                string productName = "Gallerel";
                if (details != null)
                {
                    productName = details.DisplayName;
                }

                // The generic message names the branding display name when it was loaded.
                throw new ProductKeyInvalidException("An error occurred while checking the product key, contact your " + productName + " administrator");
            }
        }
    }
}
