/*
 * Pairs a timestamp with a storage provider type kept as text.
 */
using System;

namespace OblaTro.Models
{
	public class PingModel
	{
		public DateTime DateTime { get; set; }
		public string StorageProviderType { get; set; }
	}
}
