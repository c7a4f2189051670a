using System;
using System.ComponentModel;

namespace TransferUI.Utilities
{
    /// <summary>
    /// Gives enum members a description taken from the language resources.
    /// </summary>
    public static class GlobalizationEnumHelper
    {
        /// <summary>
        /// Names the language resource key whose text describes the member.
        /// </summary>
        [AttributeUsage(AttributeTargets.All)]
        public class LocalizationDescriptionAttribute : DescriptionAttribute
        {
            private readonly string _resourceKey;

            public LocalizationDescriptionAttribute(string resourceKey)
                : base(resourceKey)
            {
                _resourceKey = resourceKey;
            }

            public override string Description
            {
                get
                {
                    string text = LanguageResManager.GetResourceValue(_resourceKey);
                    return string.IsNullOrEmpty(text) ? _resourceKey : text;
                }
            }
        }
    }
}
