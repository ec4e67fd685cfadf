/*
 * Webpage-side device controls: last activation result, diagnostic screen for this device and
 * child devices, screen rotation, and Wi-Fi networks. Several results come back as HttpStatusCode.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using PelriVel.Wifi;

namespace PelriVel.Webpage
{
    public interface IBaseRequestController
    {
        ActivationResponse LastActivationResponse { get; }
        bool IsDiagnosticScreenActive { get; }

        bool IsCoreConnected { get; }

        bool IsChildDiagnosticScreenActive(string deviceSerialNumber);

        HttpStatusCode RotateScreen(int angleSign, IEnumerable<string> deviceSerialNumbers = null);

        Task<HttpStatusCode> SetDiagnosticScreenActive(bool isActive, IEnumerable<string> deviceSerialNumbers = null);

        /// <summary>
        /// Pairs with LastActivationResponse, while ActivateDevice returns its own
        /// ActivationResponse.
        /// </summary>
        void ClearLastActivationResponse();

        Task<ActivationResponse> ActivateDevice(string email);

        AddNetworkResult AddNetwork(string ssid, WifiSecurityType security, string password, bool hidden,
            EapMethodOptions eapOptions = default);
            
        HttpStatusCode RemoveNetwork(string networkName);
    }
}
