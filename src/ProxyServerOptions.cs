using System;
using Garvelix.PelroZo.IO;
using System.Net;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// Store the options regarding connecting via a proxy server to the Internet
	/// for data downloading/uploading.
	/// </summary>
	public class ProxyServerOptions
	{
		private string proxyAddress;

		private string proxyUsername;

		private string proxyPassword;

		private string proxyDomain;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProxyServerOptions"/> class.
        /// </summary>
        public ProxyServerOptions()
        {
            // Starts every field empty so GetProxy can test the address length without a null
            // check.
            this.ProxyAddress = string.Empty;
            this.ProxyUsername = String.Empty;
            this.ProxyPassword = string.Empty;
            this.ProxyDomain = String.Empty;
        }


		/// <summary>
		/// The proxy server host name.
		/// </summary>
        [NoCloud]
		public string ProxyAddress
		{
			get
			{
				return this.proxyAddress;
			}

			set
			{
				this.proxyAddress = value;
			}
		}

		/// <summary>
		/// The proxy user name.
		/// </summary>
        [NoCloud]
		public string ProxyUsername
		{
			get
			{
				return this.proxyUsername;
			}

			set
			{
				this.proxyUsername = value;
			}
		}

		/// <summary>
		/// The proxy password.
		/// </summary>
        [NoCloud]
		public string ProxyPassword
		{
			get
			{
				return this.proxyPassword;
			}

			set
			{
				this.proxyPassword = value;
			}
		}

		/// <summary>
		/// The proxy domain for Windows Authentication based servers.
		/// </summary>
        [NoCloud]
        public string ProxyDomain
        {
            get
            {
                return this.proxyDomain;
            }

            set
            {
                this.proxyDomain = value;
            }
        }

        /// <summary>
        /// An instance of a <see cref="WebProxy"/> class initialized with the properties
        /// set in the options structure, or null if no proxy address is set.
        /// </summary>
        public WebProxy GetProxy()
        {
            // Only the address decides whether a proxy is used; a username alone has no effect.
            if (this.ProxyAddress.Length > 0)
            {
                return new WebProxy(this.ProxyAddress)
                {
                    Credentials = new NetworkCredential(this.ProxyUsername, this.ProxyPassword, this.ProxyDomain)
                };
            }
            else
            {
                return null;
            }
        }
	}
}
