/*
 * Binds the aeRosLink interfaces to their concrete clients and services in the app's SimpleIoc
 * container, so later lookups through the service locator resolve them. It must run before
 * anything asks the locator for these types.
 */
using LANLADOR.AppKit.Core;
using LANLADOR.AppKit.Core.Clients;
using GalaSoft.MvvmLight.Ioc;
using LANLADOR.AppKit.aeRosLink.Clients;
using LANLADOR.AppKit.aeRosLink.Services;

namespace LANLADOR.AppKit.aeRosLink
{
    public static class AerosLink
    {
        /// <summary>
        ///     Registers aerosLink Services used in hte AerosLink workflow
        /// </summary>
        public static void RegisterServices()
        {
            // ReSharper disable once PossibleNullReferenceException
            SimpleIoc simpleIoc = CommonServiceLocator.ServiceLocator.Current as SimpleIoc;
            // Needs ServiceLocator.Current to already be a SimpleIoc, since any other locator
            // makes the as-cast yield null.
            simpleIoc.Register<IAerosLinkAuthClient, AerosLinkAuthClient>();
            simpleIoc.Register<IAerosLinkSorsClient, AerosLinkSorsClient>();
            simpleIoc.Register<IAerosLinkAccountService, AerosLinkAccountService>();
            simpleIoc.Register<IAerosLinkVersionService, AerosLinkVersionService>();
            simpleIoc.Register<IRestClient, RestClient>();
            // Registered under its own concrete type, so callers resolve AerosUploadService
            // directly.
            simpleIoc.Register<AerosUploadService>();
            simpleIoc.Register<IAFLWebDavClient, LANLADORWebDavClient>();
        }
    }
}
