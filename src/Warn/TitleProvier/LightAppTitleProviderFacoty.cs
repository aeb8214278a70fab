/*
 * Picks the title provider for a form id: supplier and customer ids, compared without regard to
 * case, get their matching provider and any other id gets null. Callers must check for null and
 * call SetContext on the result before use.
 */
using Kingdee.BOS.Core;
using System;

namespace Kingdee.BOS.App.Core.Warn.TitleProvier
{
    public class LightAppTitleProviderFacoty
    {
        /// <summary>
        /// 根据表单标识，创建Provider
        /// </summary>
        /// <param name="formId"></param>
        /// <returns></returns>
        public static ILightAppTitleProvider Create(string formId)
        {
            if (formId == null)
            {
                throw new ArgumentNullException("formId");
            }

            switch(formId.ToUpperInvariant())
            {
                case "BD_SUPPLIER":
                    return new SupplierTitleProvider();
                case "BD_CUSTOMER":
                    return new CustomerTitleProvider();
            }

            return null;
        }
    }
}
