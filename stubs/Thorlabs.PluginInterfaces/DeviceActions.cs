// Stand-in for the host's action-list types (Thorlabs.PluginInterfaces), which no registry
// serves: the attributes a device SDK marks its actions with, and the list the host reads.
using System;
using System.Collections.Generic;

namespace Thorlabs.PluginInterfaces
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportActionAttribute : Attribute
    {
        public string Unit { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class ParameterAttribute : Attribute
    {
        public string Name { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public string Unit { get; set; }
    }

    public enum BaseType
    {
        Void,
        Int,
        Double,
        String,
        Enum
    }

    public class DeviceAction
    {
        public string Name { get; set; }
        public BaseType ReturnType { get; set; }
        public string Unit { get; set; }
        public List<ActionParameter> Parameters { get; set; }
    }

    public class ActionParameter
    {
        public string Name { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public string Unit { get; set; }
        public BaseType ParamType { get; set; }
        public string EnumDefinition { get; set; }
    }
}
