/*
 * Supplies view models with data-annotation validation exposed through INotifyDataErrorInfo. A
 * property setter passes the proposed value to UpdateErrors, which validates it against that
 * property's attributes, stores the messages per property name, then raises ErrorsChanged and
 * change notifications for HasErrors and NoErrors. Bindings read the messages back through
 * GetErrors.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight;
using evrorio.annotations;
using evrorio.configuration;
using evrorio.corelib.localization;

namespace evrorio.validation.abstracts
{
    /// <summary>
    /// 検証機能付きViewModelベースクラス
    /// </summary>
    public abstract class ValidationViewModelBase : ViewModelBase, INotifyDataErrorInfo
    {
        /// <summary>
        /// A null entry marks a property that was validated and passed; HasErrors counts only
        /// non-null entries.
        /// </summary>
        private Dictionary<string, IEnumerable<object>> Errors { get; } = new Dictionary<string, IEnumerable<object>>();

        /// <summary>
        /// <see cref="HasErrors"/>の反転値.
        /// </summary>
        public bool NoErrors => !HasErrors;

        /// <summary>
        /// The value is validated as given rather than read from the property, so a setter may call
        /// this before or after storing it.
        /// </summary>
        protected void UpdateErrors(object value, [CallerMemberName] string propertyName = null)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                return;
            }

            var results = new List<ValidationResult>();
            if (Validator.TryValidateProperty(value, new ValidationContext(this) { MemberName = propertyName }, results))
            {
                Errors[propertyName] = null;
            }
            else
            {
                // The projection is lazy: the UI string lookup runs each time GetErrors enumerates
                // it, falling back to the raw ErrorMessage when no UI string matches.
                Errors[propertyName] = results.Select(x =>
                {
                    var text = AppConfig.Current.FindUiString(x.ErrorMessage);
                    return text == null ? x.ErrorMessage : text.Text;
                });
            }

            RaiseErrorsChanged(propertyName);
            RaisePropertyChanged("HasErrors");
            RaisePropertyChanged("NoErrors");
        }

        private void RaiseErrorsChanged([NotNull] string propertyName)
        {
            ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));   
        }

        #region INotifyDataErrorInfo member

        public System.Collections.IEnumerable GetErrors(string propertyName)
        {
            IEnumerable<object> rules;
            // A property never validated, or one that passed, yields an empty sequence.
            if (Errors.TryGetValue(propertyName, out rules) && rules != null)
            {
                foreach (var er in rules)
                {
                    yield return er;
                }
            }
        }
        public bool HasErrors => Errors.Any(x => x.Value != null);
        /// <summary>
        /// Starts with an empty handler so RaiseErrorsChanged can invoke the event without a null
        /// check.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged = (d, e) => { /* nop */ };
        #endregion
    }
}
