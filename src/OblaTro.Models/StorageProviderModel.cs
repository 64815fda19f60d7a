/*
 * Holds one storage provider's display details and sign-in settings: client, scope and redirect
 * values, authorize and token endpoints with extra query parameters, and a separate request URL
 * with its data.
 */
using System.Collections.Generic;

namespace OblaTro.Models
{
	public class StorageProviderModel
	{
		public StorageProviderType StorageProviderType { get; set; }
		public string StorageProviderName { get; set; }
		public string Icon { get; set; }
		public string ClientId { get; set; }
		public string Scope { get; set; }
		public string RedirectUrl { get; set; }
		public string AuthorizeUrl { get; set; }
		public string AccessTokenUrl { get; set; }
		public Dictionary<string, string> AuthQueryParameters { get; set; }
		public Dictionary<string, string> TokenQueryParameters { get; set; }
		public string AuthorizationUrl { get; set; }
		public string AuthenticationRequestUrl { get; set; }
		/// <summary>
		/// A list of pairs rather than a dictionary, so keys may repeat and their order is kept.
		/// </summary>
		public IList<KeyValuePair<string, string>> AuthenticationRequestData { get; set; }
		public string LogoutUrl { get; set; }
	}
	/// <summary>
	/// Members are numbered from 1, so the default value 0 matches no named member; Local stands
	/// apart at 99.
	/// </summary>
	public enum StorageProviderType
	{
		Microsoft = 1,
		Google = 2,
		Dropbox = 3,
		AppleICloud = 4,
		FlukeLinkWareLive = 5,
		Baidu = 6,
		Box = 7,
		Local = 99
	}
}
