/*
 * Looks up text in a nested dictionary by collection name and key, using the key's ToString as the
 * inner key.
 */
using System;
using System.Collections.Generic;

namespace PelriVel.Platform
{
	public class MessageManager : IMessageManager
	{
		public Dictionary<string, Dictionary<string, string>> Messages { get; private set; }

		public string GetMessage(string collectionName, object key)
		{
		    if (key == null) {
		      throw new ArgumentNullException(nameof(key));
            }

		    try {
		      return Messages[collectionName][key.ToString()];
            }
		    catch (Exception) {
		      var message = $"Can't find message: collection name: {collectionName}, key: {key}";
              Logger.Error(message);
              return message;
            }
		}
	}
}
