using System;
using System.Security.Cryptography.X509Certificates;
using Modes.Common;

namespace Modes.DataAccess
{
    /// <summary>
    /// Параметры подключения к шлюзу.
    /// </summary>
    public class GateConnectionParam
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// Шлюз.
    /// </summary>
    public class GateWay
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// Параметры взаимодействия со шлюзом.
    /// </summary>
    public class GateInteractionOptions : DataModel
    {
        public SendType SendType { get; set; }

        public int MaketMailSMTPPort { get; set; }

        public bool PGCheck { get; set; }

        public bool BackCheck { get; set; }

        public int PGReset { get; set; }

        public int BackReset { get; set; }
    }

    /// <summary>
    /// Способ отправки макетов.
    /// </summary>
    public enum SendType
    {
        Send,
        DocumentLibrary
    }

    /// <summary>
    /// Описание установленного сертификата.
    /// </summary>
    public class CertificateDescriptor
    {
        public CertificateDescriptor(X509Certificate2 certificate)
        {
            Subject = certificate.Subject;
            Thumbprint = certificate.Thumbprint;
            NotAfter = certificate.NotAfter;
        }

        public string Subject { get; private set; }

        public string Thumbprint { get; private set; }

        public DateTime NotAfter { get; private set; }
    }

    /// <summary>
    /// Связь макета автономной работы с макетом 53500.
    /// </summary>
    public class MaketMaketOffLineCross
    {
        public Guid MaketOffline { get; set; }

        public Guid Cross { get; set; }
    }
}
