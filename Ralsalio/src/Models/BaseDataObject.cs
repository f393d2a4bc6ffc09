/*
 * Observable base for records synced with an Azure mobile service. Each new instance gets a fresh
 * GUID string as its Id, and the attributes set the JSON names and mark the update timestamp and
 * version fields.
 */
using Newtonsoft.Json;
using System;
using Ralsalio.Models;

namespace Ralsalio.Models
{
	public class BaseDataObject : ObservableObject
	{
		public BaseDataObject()
		{
			Id = Guid.NewGuid().ToString();
		}

		[JsonProperty(PropertyName = "id")]
		public string Id { get; set; }

		[JsonProperty(PropertyName = "createdAt")]
		public DateTimeOffset CreatedAt { get; set; }

		[Microsoft.WindowsAzure.MobileServices.UpdatedAt]
		public DateTimeOffset UpdatedAt { get; set; }

		[Microsoft.WindowsAzure.MobileServices.Version]
		public string AzureVersion { get; set; }
	}
}
