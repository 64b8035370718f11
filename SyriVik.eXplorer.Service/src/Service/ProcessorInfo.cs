/*
 * Plain holder for one processor's name, clock speed and manufacturer, all as strings.
 */
namespace SyriVik.eXplorer.Service
{
    public class ProcessorInfo
    {
        public string ProcessorName { get; set; }
        public string ProcessorClockSpeed { get; set; }
        public string ProcessorManufacturer { get; set; }
    }
}
