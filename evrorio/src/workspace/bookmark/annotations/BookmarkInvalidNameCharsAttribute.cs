/*
 * Fails validation when a string property contains any character given to the attribute, and
 * reports the attribute's error message against that property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace evrorio.workspace.bookmark.annotations
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class BookmarkInvalidNameCharsAttribute : ValidationAttribute
    {
        private readonly IReadOnlyCollection<char> _invalidChars;
        public BookmarkInvalidNameCharsAttribute(params char[] invalidChars)
        {
            _invalidChars = invalidChars;
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            var name = (string)value;
            // A single occurrence of any listed character is enough: with '/' and ':' listed,
            // "a/b" fails.
            if (_invalidChars.Any(x => name.Contains(x)))
            {
                // Passing the member name ties the error to the validated property.
                return new ValidationResult(base.ErrorMessage, new string[] { validationContext.MemberName });
            }

            return ValidationResult.Success;
        }
    }
}
