/*
 * Registers the cash register factory with the host when the plug-in is constructed and keeps the
 * culture in step with the host terminal. It also makes sure a WPF application runs on its own STA
 * thread, so the driver's windows have a dispatcher. Every handle returned by the host goes into a
 * list that Dispose releases. A license or registration failure logs a warning and shuts the
 * plug-in down before the UI thread is started.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Exceptions;

namespace Resto.Front.Api.DallaTra
{

    [PluginLicenseModuleId(21059601)]
    public class BelsaViaFiscalDriverPlugin : IFrontPlugin
    {
        /// <summary>
        /// Holds the factory registration and the culture subscription. Entries added before a
        /// failure stay here for Dispose.
        /// </summary>
        readonly List<IDisposable> subscriptions;
        // Set once this plug-in has started the WPF application; only that one is shut down.
        static bool uiDispatcherStarted;

        public BelsaViaFiscalDriverPlugin()
        {
            // Runs before the factory is built, so the labels it resolves use the host terminal's
            // culture.
            ReinitializeCulture();
            this.subscriptions = new List<IDisposable>();

            var factory = new BelsaViaFactory();

            try
            {
                this.subscriptions.Add(PluginContext.Operations.RegisterCashRegisterFactory(factory));

                this.subscriptions.Add(PluginContext.Notifications.CurrentCultureChanged.Subscribe(cultures => ReinitializeCulture(cultures.Item1, cultures.Item2)));

                InitializeUiDispatcher();
            }
            catch (LicenseRestrictionException ex)
            {
                PluginContext.Log.Warn(ex.Message);
                PluginContext.Shutdown();
                return;
            }
            catch (PaymentSystemRegistrationException ex)
            {
                PluginContext.Log.WarnFormat("BelsaViaCashRegister.ctor :: '{0}' wasn't registered. Reason: {1}", factory.FactoryCode, ex.Message);
                PluginContext.Shutdown();
                return;
            }

            PluginContext.Log.InfoFormat("BelsaViaCashRegister.ctor :: '{0}' was successfully registered on server.", factory.FactoryCode);
        }

        /// <summary>
        /// Ends the registration and the culture subscription, then asks the UI dispatcher that the
        /// plug-in started to shut down.
        /// </summary>
        public void Dispose()
        {
            if (subscriptions != null)
            {
                foreach (IDisposable subscription in subscriptions)
                {
                    subscription?.Dispose();
                }
            }
            ShutdownUiDispatcher();
        }

        /// <summary>
        /// With no arguments, both cultures come from the host terminal settings, while the change
        /// notification passes them in. The default-thread values make threads started later, such
        /// as the UI thread, begin in the same cultures.
        /// </summary>
        private void ReinitializeCulture(CultureInfo culture = null, CultureInfo uiCulture = null)
        {
            if (culture == null && uiCulture == null)
            {
                var settings = PluginContext.Operations.GetHostTerminalSettings();
                culture = settings.Culture;
                uiCulture = settings.UICulture;
            }

            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = uiCulture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = uiCulture;
        }

        private static void InitializeUiDispatcher()
        {
            // If the host already runs a WPF application, that one is used and uiDispatcherStarted
            // stays false.
            if (Application.Current != null)
                return;

            using (var uiThreadStartedSignal = new ManualResetEvent(false))
            {
                // WPF needs an STA thread. OnExplicitShutdown keeps the application running after
                // its last window closes.
                var thread = new Thread(() =>
                {
                    var app = new Application()
                    {
                        ShutdownMode = ShutdownMode.OnExplicitShutdown
                    };

                    StartupEventHandler startupHandler = null;
                    // Signals the waiting constructor once Run has raised Startup, then detaches
                    // itself so it runs only once.
                    startupHandler = (s, e) =>
                    {
                        uiThreadStartedSignal.Set();
                        app.Startup -= startupHandler;
                    };
                    app.Startup += startupHandler;

                    app.Run();
                });

                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                // Blocks until Startup, so Application.Current exists when the constructor
                // returns. The event is disposed only after this wait ends.
                uiThreadStartedSignal.WaitOne();
                uiDispatcherStarted = true;
            }
        }

        private static void ShutdownUiDispatcher()
        {
            // Nothing to shut down when registration failed before the UI thread started, or when
            // the application belongs to the host.
            if (!uiDispatcherStarted)
                return;
            // Queues the shutdown on the UI thread and returns without waiting for it.
            Application.Current.Dispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
        }
    }
}
