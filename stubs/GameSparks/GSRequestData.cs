// Stand-in for the GameSparks client SDK: GSRequestData, a GSData that request data is built in.
using System.Collections.Generic;

namespace GameSparks.Core
{
    public class GSRequestData : GSData
    {
        public GSRequestData()
        {
        }

        public GSRequestData(GSData wrapper) : base(wrapper != null ? wrapper.BaseData : null)
        {
        }

        public GSRequestData(string json) : base(Json.Parse(json))
        {
        }

        public GSRequestData AddString(string paramName, string value)
        {
            BaseData[paramName] = value;
            return this;
        }

        public GSRequestData AddNumber(string paramName, long value)
        {
            BaseData[paramName] = value;
            return this;
        }

        public GSRequestData AddNumber(string paramName, double value)
        {
            BaseData[paramName] = value;
            return this;
        }

        public GSRequestData AddBoolean(string paramName, bool value)
        {
            BaseData[paramName] = value;
            return this;
        }

        public GSRequestData AddObject(string paramName, GSData value)
        {
            BaseData[paramName] = value != null ? value.BaseData : null;
            return this;
        }

        public GSRequestData AddNumberList(string paramName, List<int> value)
        {
            var list = new List<object>();
            foreach (int i in value)
                list.Add((long)i);
            BaseData[paramName] = list;
            return this;
        }
    }
}
