/*
 * Carries the outcome of a device operation. Code true means success and false means failure, and
 * Msg describes it. The parameterless constructor gives a success whose message is "(none)".
 */
namespace VallaVio
{
    public class RenbeliaError
    {
        private bool _Code;
        private string _Msg;

        public bool Code
        {
            get { return _Code; }
            private set { _Code = value; }
        }

        public string Msg
        {
            get { return _Msg; }
            private set { _Msg = value; }
        }

        public RenbeliaError()
        {
            Code = true;
            Msg = "(none)";
        }

        public RenbeliaError(bool Code, string Msg)
        {
            this.Code = Code;
            this.Msg = Msg;
        }
    }
}
