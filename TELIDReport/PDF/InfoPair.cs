/*
 * Pairs a description string with a content string; the parameterless constructor sets both to
 * empty rather than null.
 */
namespace TELIDReport.PDF
{
    public class InfoPair
    {
        public string description;
        public string content;

        public InfoPair()
        {
            description = "";
            content = "";
        }

        public InfoPair(string _description, string _content)
        {
            description = _description;
            content = _content;
        }
    }
}
