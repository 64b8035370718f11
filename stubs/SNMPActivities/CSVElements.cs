// Stand-in for CSVElements of the SNMPActivities assembly, which this repository does not hold:
// the workflow activities of XamlSamples name it as the type of their CSV row arguments. Their
// compiled code calls none of its members, and the workflow bodies that fill it run only in the
// WF4 runtime on Windows, so it has none.
namespace DorteTia.SNMPActivities
{
    public class CSVElements
    {
    }
}
