// Stand-in for the platform's Kingdee.BOS.KDExceptionValidate: a validation failure with a title.
namespace Kingdee.BOS
{
    public class KDExceptionValidate : KDException
    {
        public KDExceptionValidate(string code, string title, string message)
            : base(code, message)
        {
            this.Title = title;
        }

        public string Title { get; set; }
    }
}
