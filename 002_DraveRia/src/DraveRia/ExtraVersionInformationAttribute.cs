/*
 * Declares an assembly-level attribute, allowed once per assembly, that carries one extra version
 * string read back through ExtraVersionInformation.
 */
using System;

namespace DraveRia
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    public sealed class ExtraVersionInformationAttribute : Attribute
    {
        public ExtraVersionInformationAttribute(string extraVersionInformation)
        {
            m_extraVersionInformation = extraVersionInformation;
        }

        public string ExtraVersionInformation
        {
            get { return m_extraVersionInformation; }
        }


        private string m_extraVersionInformation;
    }
}
