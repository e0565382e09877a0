/*
 * CPU name and manufacturer values that are trimmed on set and never return null, plus a cached
 * check of whether the manufacturer string equals "GenuineIntel".
 */
namespace QUADARIO.SystemTest.DALRINIX.Tests.PrerequisiteHardware
{
    internal class CpuInfo
    {
        private string _name;
        public string Name
        {
            get { return _name ?? string.Empty;}
            set { _name = (value ?? string.Empty).Trim();}
        }

        private string _manufacturer;
        public string Manufacturer
        {
            get { return _manufacturer ?? string.Empty;}
            set { _manufacturer =(value ?? string.Empty).Trim();}
        }

        private bool? _isIntelCpu;
        public bool IsIntelCpu
        {
            get
            {
                // Computed on first read and then kept, so assigning Manufacturer after IsIntelCpu
                // has been read does not change the answer. The compare is case-sensitive and
                // needs an exact match after trimming.
                if(!_isIntelCpu.HasValue)
                    _isIntelCpu = string.Compare(_manufacturer, "GenuineIntel", System.StringComparison.InvariantCulture) == 0;
                return _isIntelCpu.Value;
            }
        }
    }
}
