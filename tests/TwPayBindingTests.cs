/*
 * Calls the payment binding's model types directly, without the host, resetting the stub phone
 * before each test.
 */
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Stubs;
using TW.Com.Cyberio.Twpaylib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CYLAREX.Tests
{
    /// <summary>The binding's calls that the twPay job does not make.</summary>
    public class TwPayBindingTests
    {
        public TwPayBindingTests()
        {
            Phone.Reset();
        }

        [Fact]
        public void ModelFindsRecordsByIndexAndTagId()
        {
            var model = new EmvcoModel(Android.App.Application.Context);
            // Tag 2600 and index 100 must give the very same record object.
            Assert.Same(model.GetRecordByTagID("2600"), model.GetRecordByIndex(100));
            Assert.Null(model.GetRecordByTagID("6299"));
        }

        [Fact]
        public void RecordsAreFoundByFullTagIdAndSaved()
        {
            var context = Android.App.Application.Context;
            var data = new DataModel();
            data.InsertRecord("", "00", 2, "01");
            data.InsertRecord("", "62", 10, "0106ABC123");
            // A full tag id is the parent id followed by the tag, so this record is found as 6201
            // and not as 01.
            data.InsertRecord("62", "01", 6, "ABC123");
            Assert.Equal("01", data.GetValueByFullTagID("00"));
            Assert.Equal("ABC123", data.GetValueByFullTagID("6201"));
            Assert.Null(data.GetValueByFullTagID("01"));

            data.SaveTWQRPJsonFile(context);
            var twqrp = JObject.Parse(File.ReadAllText(Path.Combine(context.FilesDir.AbsolutePath, Common.TwqrpJsonFile)));
            Assert.Equal("{\"00\":\"01\",\"62\":\"0106ABC123\",\"6201\":\"ABC123\"}", twqrp.ToString(Formatting.None));
        }
    }
}
