/*
 * Serializable validator that adds a settable error Level starting at SimpleWarning; it defines no
 * validation logic of its own.
 */
using System;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;


namespace Kingdee.BOS.App.Core.Validation
{
    [Serializable]
    public class SaveRuleValidator : AbstractValidator
    {
        #region members
        /// <summary>
        /// Default level, used until Level is set.
        /// </summary>
        private ErrorLevel _level = ErrorLevel.SimpleWarning;
        #endregion

        #region properties

        public virtual ErrorLevel Level
        {
            get
            {
                return this._level;
            }
            set
            {
                this._level = value;
            }
        }
        #endregion
    }
}
