namespace NVIDIA.UpdateService.Hardware
{
    /// <summary>
    /// What the backend signs the primary GPU's id for: the service session's sign mode, public key
    /// and nonce, with the client and driver versions.
    /// </summary>
    public sealed class SigningPayload
    {
        public SigningPayload(int signMode, string publicKey, string nonce, string clientVersion, string driverVersion)
        {
            SignMode = signMode;
            PublicKey = publicKey;
            Nonce = nonce;
            ClientVersion = clientVersion;
            DriverVersion = driverVersion;
        }

        public int SignMode { get; private set; }

        public string PublicKey { get; private set; }

        public string Nonce { get; private set; }

        public string ClientVersion { get; private set; }

        public string DriverVersion { get; private set; }
    }
}
