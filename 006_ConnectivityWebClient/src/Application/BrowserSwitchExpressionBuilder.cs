/*
 * Lets page markup bind a property to whether the current request's browser reports itself as
 * "ie". When a page is compiled, GetCodeExpression emits a call to one of the static GetIsIE
 * overloads. When a page is evaluated without compilation, EvaluateExpression calls GetIsIE
 * directly. In both cases the browser name is read from the current HTTP request at run time.
 */
using System;
using System.Web.Compilation;
using System.Web.UI;
using System.Web;
using System.CodeDom;
using System.Reflection;

namespace Connectivity.WebClient.Application
{
    /// <summary>
    /// Expression builder that evaluates to whether the requesting browser is Internet Explorer.
    /// </summary>
    public class BrowserSwitchExpressionBuilder : ExpressionBuilder
    {
        public override CodeExpression GetCodeExpression(BoundPropertyEntry entry, object parsedData, ExpressionBuilderContext context)
        {
            // Expressions in the Page directive have no target property, so the generated call
            // uses the one-argument overload.
            if (null == entry.DeclaringType || null == entry.PropertyInfo)
            {
                // This will occur when the expression is in the Page directive portion.
                return new CodeMethodInvokeExpression(
                                    new CodeTypeReferenceExpression(GetType()),
                                    "GetIsIE",
                                    new CodePrimitiveExpression(entry.Expression.Trim()));
            }
            else
            {


                // The generated code calls GetIsIE by name through this type, so renaming the
                // method or changing the overload signatures breaks compiled pages.
                return new CodeMethodInvokeExpression(
                               new CodeTypeReferenceExpression(GetType()),
                               "GetIsIE",
                               new CodePrimitiveExpression(entry.Expression.Trim()),
                               new CodeTypeOfExpression(entry.DeclaringType),
                               new CodePrimitiveExpression(entry.PropertyInfo.Name));
            }
        }

        public static object GetIsIE(string key, Type targetType, string propertyName)
        {
            // The key, target type and property name are ignored; only the lowercased browser name
            // decides the result.
            return (HttpContext.Current.Request.Browser.Browser.ToLower() == "ie");
        }

        public static object GetIsIE(string key)
        {
            return (HttpContext.Current.Request.Browser.Browser.ToLower() == "ie");
        }

        public override bool SupportsEvaluate
        {
            get
            {
                return true;
            }
        }

        public override object EvaluateExpression(object target, BoundPropertyEntry entry, object parsedData, ExpressionBuilderContext context)
        {
            return GetIsIE(entry.Expression, target.GetType(), entry.PropertyInfo.Name);
        }

    }
}
