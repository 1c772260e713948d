using System;

namespace MIVETRO.Attr
{
    /// <summary>
    /// 枚举描述: keeps a description on an enum field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DescriptionEnumAttribute : Attribute
    {
        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; private set; }

        public DescriptionEnumAttribute(string description)
        {
            this.Description = description;
        }
    }
}
