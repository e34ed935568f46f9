/*
 * Limits a string property to the two choices "True" and "False" in editors that honour
 * TypeConverter standard values, such as a PropertyGrid. Because the values are exclusive, no
 * other text can be entered.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Zalvavia.eValidator.Workstation
{
    internal class PropertyContainerConverter_Bool : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(new List<string> {"True", "False"});
        }
    }
}
