using System.IO;
using Newtonsoft.Json.Linq;
using Stubs;
using TW.Com.Cyberio.Twpaylib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CYLAREX.Tests
{
    public class TwPayBindingTests
    {
        public TwPayBindingTests()
        {
            Phone.Reset();
        }

        [Fact]
        public void ModelFindsKnownTagsAndNotUnknownOnes()
        {
            var model = new EmvcoModel(Android.App.Application.Context);
            int index = model.GetIndexByTagID("2600");
            Assert.True(index > 0);
            Assert.NotNull(model.GetRecordByIndex(index));
            Assert.NotNull(model.GetRecordByTagID("6201"));
            Assert.Equal(-1, model.GetIndexByTagID("6299"));
            Assert.Null(model.GetRecordByTagID("6299"));
        }

        [Fact]
        public void RecordsAreFoundByFullTagIdAndSaved()
        {
            var context = Android.App.Application.Context;
            var data = new DataModel();
            data.InsertRecord("", "00", 2, "01");
            data.InsertRecord("", "62", 10, "0106ABC123");
            data.InsertRecord("62", "01", 6, "ABC123");
            Assert.Equal("01", data.GetValueByFullTagID("00"));
            Assert.Equal("ABC123", data.GetValueByFullTagID("6201"));
            Assert.Null(data.GetValueByFullTagID("01"));

            data.SaveToJsonFile(context);
            data.SaveTWQRPJsonFile(context);
            var parsed = JObject.Parse(File.ReadAllText(Path.Combine(context.FilesDir.AbsolutePath, Common.ParsedJsonFile)));
            Assert.Equal(3, ((JArray)parsed[Common.ParsedJsonRootKey]).Count);
            Assert.Equal("62", (string)parsed[Common.ParsedJsonRootKey][2]["parentTagID"]);
            var twqrp = JObject.Parse(File.ReadAllText(Path.Combine(context.FilesDir.AbsolutePath, Common.TwqrpJsonFile)));
            Assert.Equal("ABC123", (string)twqrp["6201"]);
        }
    }
}
