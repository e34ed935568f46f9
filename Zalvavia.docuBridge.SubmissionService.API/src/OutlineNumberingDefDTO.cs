/*
 * One level of outline numbering: the separator, the number format and the starting Seed value.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class OutlineNumberingDefDTO
    {
        public OutlineNumberSeparator Separator { get; set; }

        public OutlineNumberFormat Format { get; set; }

        public int Seed { get; set; }
    }
}
