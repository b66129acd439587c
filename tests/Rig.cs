using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Xml;
using torneTec.Common.MessageHandler.MessageWrapper;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.Foundation;
using torneTec.PlatformManagement.Host;
using torneTec.PlatformManagement.PlatformSeekers;

namespace PlatformSeekers.Tests
{
    /// <summary>The stand-in host on a lab, with seekers created and activated as the example host does.</summary>
    internal sealed class Rig
    {
        public Rig(string lab, FeatureManager features = null)
        {
            Host = new PlatformObjectManager(Lab.Parse(Parse(lab)));
            Features = features ?? new FeatureManager();
        }

        public PlatformObjectManager Host { get; }
        public FeatureManager Features { get; }

        public List<string> Messages { get { return MessageWrapper.Log.Select(x => x.GetType().Name).ToList(); } }

        public List<string> Registered { get { return Host.GetRegisteredPlatforms(null).Select(x => x.PoName).ToList(); } }

        public IEnumerable<IPlatformRegisterInfo> Recent { get { return Host.PlatformRegisterInfoServer.RecentHardware.GetItems(null); } }

        public T Seeker<T>(PlatformType type, object configuration = null, bool startupSeeking = false, bool initialFullScan = false) where T : BasePlatformSeeker
        {
            T seeker = (T)Activator.CreateInstance(typeof(T), type, type + " seeker", Host, type + " seeker");
            Host.AddSeeker(seeker);
            seeker.Create(Features, configuration);
            seeker.EnableStartupSeeking = startupSeeking;
            seeker.InitialFullScan = initialFullScan;
            seeker.PoActive = true;
            return seeker;
        }

        public IPlatformObject Platform(string name) { return Host.GetRegisteredPlatforms(x => x.PoName == name).Single(); }

        /// <summary>Connects the driver to a net box, as the host does through the connection helper.</summary>
        public void Connect(string address, int boxType = 1)
        {
            using (ConnectionHelper helper = new ConnectionHelper(Host, new MessageWrapper("test", 0, "test")))
            {
                helper.TryConnect(address, out uint _, "box", boxType);
            }
        }

        /// <summary>Applies an experiment's assignment (JSON, single quotes for double quotes) through the seeker.</summary>
        public IPlatformObject Assign(BasePlatformSeeker seeker, string assignment, bool apply = true)
        {
            string json = assignment.Replace('\'', '"');
            Experiment = new PlatformObject(Host, seeker.ProvidedPlatformType, "experiment", null)
            {
                AssignmentInfo = AssignmentInfo.Parse(json, seeker.ProvidedPlatformType),
            };
            return apply ? seeker.ApplyPlatformAssignment(json, Experiment) : seeker.SeekAssignablePlatform(json);
        }

        /// <summary>The experiment's platform of the last assignment.</summary>
        public PlatformObject Experiment { get; private set; }

        /// <summary>Register infos written as JSON, with single quotes for double quotes.</summary>
        public static IPlatformRegisterInfo[] Infos(params string[] infos)
        {
            return infos.Select(x => (IPlatformRegisterInfo)Lab.ReadRegisterInfo(Parse(x))).ToArray();
        }

        /// <summary>A seeker's configuration element holding the given settings (and a comment, which seekers skip).</summary>
        public static XmlElement Configuration(string settings)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<Configuration><!-- seeker settings -->" + settings + "</Configuration>");
            return doc.DocumentElement;
        }

        public static JsonElement Parse(string json) { return JsonDocument.Parse(json.Replace('\'', '"')).RootElement; }
    }
}
