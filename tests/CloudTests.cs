/*
 * Runs the cloud save paths of both LandeDorV103 and GalleVex against a real HTTP service that is
 * started in-process for each test, so every request goes over loopback. The constructor starts
 * the service on a free port and adds a middleware that counts requests. It then points both
 * classes' static cloudUrl at the service, so tests can check how many requests a save sends.
 * Application.cloudProjectId is set to "game"; each test keeps it or clears it first. Dispose
 * stops the service before the base class cleans up.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CloudServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using UnityEngine;
using Xunit;
using ZENRERIX;

namespace Tests
{
    /// Cloud save and load against the stand-in of the cloud save service, started on a loopback port.
    public class CloudTests : Host
    {
        private readonly WebApplication service;
        private readonly GalleVex vex = new GalleVex();
        private readonly MonoBehaviour script = new MonoBehaviour();
        private int requests;

        public CloudTests()
        {
            // Port 0 lets the operating system pick a free port, which is read back from
            // service.Urls below. The last argument's parts match the "dev" DevID, the "game"
            // project id and the "player" UserID that the tests use.
            service = Service.Create(new[]
            {
                "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning", "dev/game/player",
            });
            // Registered before Start so it sees every request. The requests field is the count
            // that tests compare before and after a save.
            service.Use((context, next) =>
            {
                requests++;
                return next(context);
            });
            service.Start();
            // Single() holds because only one URL is bound.
            LandeDorV103.cloudUrl = GalleVex.cloudUrl = service.Urls.Single() + "/Unity/Cloud/";
            Application.cloudProjectId = "game";
        }

        /// <summary>
        /// Builds a unit through NewUnit with an empty path and node name, then switches it to
        /// cloud mode for DevID "dev" and the given user.
        /// </summary>
        private static LandeDorV103 CloudUnit(string userID, params (string, object)[] fields)
        {
            var unit = NewUnit("", "", fields);
            unit.defaultValues["isCloud"] = true;
            unit.defaultValues["DevID"] = "dev";
            unit.defaultValues["UserID"] = userID;
            return unit;
        }

        private object LoadWithGalleVex(string name, string userID)
        {
            // Stays "nothing" if the callback never runs, which tells a missing callback apart
            // from a null result. The value is read as soon as StartCoroutine returns.
            object loaded = "nothing";
            script.StartCoroutine(vex.LoadLandeDorCloud(name, "dev", userID, script, value => loaded = value));
            return loaded;
        }

        [Fact]
        public void TheUnitSavesToTheCloudAndLoadsBack()
        {
            var saver = CloudUnit("player", ("coins", 5), ("where", new List<object> { new Vector2(1, 2), 3 }));
            // The loader lists the fields in the other order, with null values. The collected
            // values follow its order, so where comes before coins.
            var loader = CloudUnit("player", ("where", null), ("coins", null));
            var collector = new Collector(loader);

            Fire(saver.enter);
            Fire(loader.load);
            // A saved List<object> comes back as an ArrayList.
            Assert.Equal(new object[] { new ArrayList { new Vector2(1, 2), 3 }, 5 }, collector.values);

            // Both fields change: one read and one write of the whole text, so no older text can arrive last.
            saver.defaultValues["Value0"] = 6;
            // Value0 is the saver's first field, coins, and Value1 is its second, where, as the
            // later expected values [[4], 6] show.
            saver.defaultValues["Value1"] = new List<object> { 4 };
            int sent = requests;
            Fire(saver.enter);
            Assert.Equal(sent + 2, requests);
            Fire(loader.load);
            Assert.Equal(new object[] { new ArrayList { 4 }, 6 }, collector.values);
        }

        [Fact]
        public void GalleVexSavesToTheCloudAndLoadsBack()
        {
            vex.SaveLandeDorCloud("coins", 5, "dev", "player", script);
            vex.SaveLandeDorCloud("where", new List<object> { new Vector3(1, 2, 3), 4 }, "dev", "player", script);

            Assert.Equal(new ArrayList { new Vector3(1, 2, 3), 4 }, LoadWithGalleVex("where", "player"));
            Assert.Equal(5, LoadWithGalleVex("coins", "player"));

            int sent = requests;
            // An empty DevID or an empty UserID makes the save send no request, as the unchanged
            // count shows.
            vex.SaveLandeDorCloud("coins", 7, "", "player", script);
            vex.SaveLandeDorCloud("coins", 7, "dev", "", script);
            Assert.Equal(sent, requests);
        }

        [Fact]
        public void AUserTheServiceDoesNotKnowLoadsNothing()
        {
            var unit = CloudUnit("stranger", ("coins", 5));
            var collector = new Collector(unit);

            Fire(unit.enter);
            Fire(unit.load);

            // For an unknown user the unit logs the service's answer and fires no values, and
            // GalleVex passes null to its callback.
            Assert.Contains("Not in Database", Log);
            Assert.Null(collector.values);
            Assert.Null(LoadWithGalleVex("coins", "stranger"));
        }

        [Fact]
        public void WithoutACloudProjectIdTheUnitSendsNothing()
        {
            Application.cloudProjectId = string.Empty;
            var unit = CloudUnit("player", ("coins", 5));

            Fire(unit.enter);
            Fire(unit.load);

            // Splitting on the message gives the number of occurrences plus one, so 2 means one
            // message for the save and one for the load.
            Assert.Equal(2, Log.Split("Missing Cloud Project Id").Length - 1);
            Assert.Equal(0, requests);
        }

        public override void Dispose()
        {
            // Blocks until the service has stopped, then runs the base class's cleanup.
            service.DisposeAsync().AsTask().Wait();
            base.Dispose();
        }
    }
}
