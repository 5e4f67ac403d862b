/*
 * Stand-in for WAF's System.Waf.Applications.DataModel: a Model that also reports validation
 * errors through IDataErrorInfo, which WPF bindings with ValidatesOnDataErrors show. A property's
 * error is what GetError (overridden by the program for its own rules) returns, or else the first
 * failing DataAnnotations attribute on it ([Required], [Range], [StringLength] ...).
 * IsModelValid() is true when no public property has an error.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Waf.Foundation;

namespace System.Waf.Applications
{
    /// <summary>
    /// Base class for data models and view models.
    /// </summary>
    public abstract class DataModel : Model, IDataErrorInfo
    {
        /// <summary>
        /// The error of one property; checked before the property's validation attributes. Null
        /// or empty means no error.
        /// </summary>
        protected virtual string GetError(string memberName)
        {
            return null;
        }

        /// <summary>
        /// True when no public property of the model has an error.
        /// </summary>
        public bool IsModelValid()
        {
            return !GetErrors().Any();
        }

        string IDataErrorInfo.Error
        {
            get { return string.Join(Environment.NewLine, GetErrors()); }
        }

        string IDataErrorInfo.this[string memberName]
        {
            get
            {
                string error = GetError(memberName);
                if (!string.IsNullOrEmpty(error))
                {
                    return error;
                }

                // TypeDescriptor gives the most derived property when a class hides one.
                PropertyDescriptor property = TypeDescriptor.GetProperties(this)[memberName];
                var attributes = property?.Attributes.OfType<ValidationAttribute>().ToList();
                if (attributes == null || attributes.Count == 0)
                {
                    return null;
                }

                var context = new ValidationContext(this) { MemberName = memberName, DisplayName = property.DisplayName };
                var results = new List<ValidationResult>();
                Validator.TryValidateValue(property.GetValue(this), context, results, attributes);
                return results.Select(x => x.ErrorMessage).FirstOrDefault();
            }
        }

        private IEnumerable<string> GetErrors()
        {
            return TypeDescriptor.GetProperties(this).Cast<PropertyDescriptor>()
                .Select(x => ((IDataErrorInfo)this)[x.Name])
                .Where(x => !string.IsNullOrEmpty(x));
        }
    }
}
