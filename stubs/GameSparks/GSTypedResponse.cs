// Stand-in for the GameSparks client SDK: the typed response base (also the base of messages).
namespace GameSparks.Core
{
    public class GSTypedResponse
    {
        private readonly GSData data;

        public GSTypedResponse(GSData data)
        {
            this.data = data ?? new GSData();
        }

        public GSData BaseData
        {
            get { return data; }
        }

        /// <summary>
        /// What the server's script added to the answer; null when it added nothing.
        /// </summary>
        public GSData ScriptData
        {
            get { return data.GetGSData("scriptData"); }
        }

        public GSData Errors
        {
            get { return data.GetGSData("error"); }
        }

        public bool HasErrors
        {
            get { return Errors != null; }
        }

        public string JSONString
        {
            get { return data.JSON; }
        }
    }
}
