// Stand-in for the POS terminal's plug-in API (namespace Resto.Front.Api): the terminal is a host program
// that isn't here. The host's part (the example, the tests) fills PluginContext before any plug-in code runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Subjects;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Exceptions;

namespace Resto.Front.Api
{
    public interface IFrontPlugin : IDisposable
    {
    }

    public interface ILog
    {
        void Info(string message);
        void InfoFormat(string format, params object[] args);
        void Warn(string message);
        void WarnFormat(string format, params object[] args);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    /// <summary>Writes each entry to the console and keeps it, as "LEVEL text", for the host to read.</summary>
    public class ConsoleLog : ILog
    {
        public List<string> Entries { get; } = new List<string>();

        public void Info(string message) => Write("INFO", message);
        public void InfoFormat(string format, params object[] args) => Write("INFO", string.Format(format, args));
        public void Warn(string message) => Write("WARN", message);
        public void WarnFormat(string format, params object[] args) => Write("WARN", string.Format(format, args));
        public void Error(string message) => Write("ERROR", message);
        public void Error(string message, Exception exception) => Write("ERROR", message + " " + exception);

        private void Write(string level, string message)
        {
            var entry = level + " " + message;
            Entries.Add(entry);
            Console.WriteLine(entry);
        }
    }

    public static class PluginContext
    {
        public static ILog Log { get; set; }
        public static IOperationService Operations { get; set; }
        public static Notifications Notifications { get; set; }
        public static bool ShutdownRequested { get; private set; }

        public static void Shutdown() => ShutdownRequested = true;
    }

    public class Notifications
    {
        /// <summary>The host raises a (culture, UI culture) pair here when the terminal's language changes.</summary>
        public Subject<Tuple<CultureInfo, CultureInfo>> CurrentCultureChanged { get; } = new Subject<Tuple<CultureInfo, CultureInfo>>();
    }

    public class HostTerminalSettings
    {
        public CultureInfo Culture { get; set; }
        public CultureInfo UICulture { get; set; }
    }

    public interface IOperationService
    {
        IDisposable RegisterCashRegisterFactory(ICashRegisterFactory factory);
        HostTerminalSettings GetHostTerminalSettings();
        IOrder TryGetOrderById(Guid orderId);
        IOrder GetOrderById(Guid orderId);
    }

    public class OperationService : IOperationService
    {
        public HostTerminalSettings HostTerminalSettings { get; set; }
        public List<IOrder> Orders { get; } = new List<IOrder>();

        /// <summary>
        /// The terminal checks the plug-in's licence here. No licence is had with this stand-in: it always refuses.
        /// </summary>
        public IDisposable RegisterCashRegisterFactory(ICashRegisterFactory factory) =>
            throw new LicenseRestrictionException($"No licence for the plug-in of '{factory.FactoryCode}'.");

        public HostTerminalSettings GetHostTerminalSettings() => HostTerminalSettings;

        public IOrder TryGetOrderById(Guid orderId) => Orders.FirstOrDefault(order => order.Id == orderId);

        public IOrder GetOrderById(Guid orderId) =>
            TryGetOrderById(orderId) ?? throw new KeyNotFoundException($"Order {orderId} not found.");
    }

    public interface IOperationDataContext
    {
    }

    public interface ICafeSession
    {
    }
}

namespace Resto.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
        }
    }
}

namespace Resto.Front.Api.Exceptions
{
    public class LicenseRestrictionException : Exception
    {
        public LicenseRestrictionException(string message) : base(message) { }
    }

    public class PaymentSystemRegistrationException : Exception
    {
        public PaymentSystemRegistrationException(string message) : base(message) { }
    }

    public class DeviceException : Exception
    {
        public DeviceException(string message, string subject = null)
            : base(subject == null ? message : message + ": " + subject) { }
    }

    public class DeviceNotStartedException : DeviceException
    {
        public DeviceNotStartedException(string message) : base(message) { }
    }

    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message, bool canRetry) : base(message) { }
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface IUser
    {
    }
}
