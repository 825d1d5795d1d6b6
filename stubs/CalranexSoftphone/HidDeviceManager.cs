// Stand-in for the Calranex softphone's COM object "DeviceManager.HidDeviceManager", which the
// headset driver (021) calls back through its IHidDeviceManager interface (IID
// 10315D60-2CE6-467F-B77C-276FC8E0E79A). Without COM the object is a transparent proxy that, like a
// COM object answering QueryInterface, can be cast to any interface with that IID, and reports
// every call it receives (HookSwitchUp, MuteOn, DtmfKeyDown, ...).
using System;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace CalranexSoftphone
{
    public sealed class HidDeviceManager : RealProxy, IRemotingTypeInfo
    {
        public const string ProgId = "DeviceManager.HidDeviceManager";

        private static readonly Guid IidHidDeviceManager = new Guid("10315D60-2CE6-467F-B77C-276FC8E0E79A");

        private readonly Action<string> received;

        /// <summary>
        /// received gets each call as text, e.g. "HookSwitchUp()" or "DtmfKeyDown('5')".
        /// </summary>
        public HidDeviceManager(Action<string> received)
            : base(typeof(MarshalByRefObject))
        {
            this.received = received;
        }

        public string TypeName
        {
            get { return ProgId; }
            set { }
        }

        public bool CanCastTo(Type fromType, object o)
        {
            return fromType.GUID == IidHidDeviceManager;
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            received(call.MethodName + "(" + string.Join(", ", call.InArgs.Select(Format)) + ")");
            return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
        }

        /// <summary>
        /// DTMF keys are the key's character as a byte.
        /// </summary>
        private static string Format(object arg)
        {
            return arg is byte key ? "'" + (char)key + "'" : Convert.ToString(arg);
        }
    }
}
