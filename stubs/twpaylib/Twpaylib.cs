// Stand-in for the Java side of the TW Pay library (tw/com/cyberio/twpaylib), written from the binding's callers.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Newtonsoft.Json.Linq;
using Org.Json;

namespace tw.com.cyberio.twpaylib
{
    public class Common : Java.Lang.Object
    {
        public const string EMVCO_JSON_FILE = "emvco.json";
        public const string EMVCO_JSON_ROOT_KEY = "emvco";
        public const string PARSED_JSON_FILE = "parse_result.json";
        public const string PARSED_JSON_ROOT_KEY = "parse_result";
        public const string TWQRP_JSON_FILE = "twqrp.json";
    }

    public class EmvcoTag : Common
    {
        public readonly string id;
        public readonly string name;

        public EmvcoTag(JSONObject dict)
        {
            id = dict.GetString("id");
            name = dict.GetString("name");
        }
    }

    public class EmvcoModel : Common
    {
        readonly List<EmvcoTag> tags = new List<EmvcoTag>();

        public EmvcoModel(Context context)
        {
            using (var reader = new StreamReader(context.Assets.Open(EMVCO_JSON_FILE)))
            {
                var array = new JSONObject(reader.ReadToEnd()).GetJSONArray(EMVCO_JSON_ROOT_KEY);
                for (int i = 0; i < array.Length(); i++) tags.Add(new EmvcoTag(array.GetJSONObject(i)));
            }
        }

        public int getIndexByTagID(string tagID) => tags.FindIndex(t => t.id == tagID);

        public EmvcoTag getRecordByIndex(int index) => tags[index];

        public EmvcoTag getRecordByTagID(string tagID) => tags.Find(t => t.id == tagID);
    }

    public class Record : Common
    {
        public string parentTagID = "";
        public string tagID = "";
        public int length;
        public string value = "";

        public Record() { }

        public Record(string parentTagID, string tagID, int length, string value)
        {
            this.parentTagID = parentTagID ?? "";
            this.tagID = tagID;
            this.length = length;
            this.value = value;
        }

        public string fullTagID => parentTagID + tagID;
    }

    public class DataModel : Common
    {
        readonly List<Record> records = new List<Record>();

        public void insertRecord(string parentTagID, string tagID, int length, string value) => records.Add(new Record(parentTagID, tagID, length, value));

        public string getValueByFullTagID(string fullTagID) => records.FirstOrDefault(r => r.fullTagID == fullTagID)?.value;

        public void saveToJsonFile(Context context) => save(context, PARSED_JSON_FILE, new JObject
        {
            [PARSED_JSON_ROOT_KEY] = new JArray(records.Select(r => new JObject { ["parentTagID"] = r.parentTagID, ["tagID"] = r.tagID, ["length"] = r.length, ["value"] = r.value }))
        });

        public void saveTWQRPJsonFile(Context context)
        {
            var json = new JObject();
            foreach (var r in records) json[r.fullTagID] = r.value;
            save(context, TWQRP_JSON_FILE, json);
        }

        void save(Context context, string fileName, JObject json) => File.WriteAllText(Path.Combine(context.FilesDir.AbsolutePath, fileName), json.ToString());
    }
}
