/*
 * Keeps whole update packages in memory, keyed by package id, and serves slices of them as chunks.
 * One lock guards every access to the dictionary.
 */
using PelriVel.SingleApp;
using System;
using System.Collections.Generic;

namespace SingleAppClient
{
  public class InMemoryChunkProvider : IChunkProvider
  {
    private readonly Dictionary<string, byte[]> _packages;
    private readonly object _lockObject = new object();

    public InMemoryChunkProvider()
    {
      _packages = new Dictionary<string, byte[]>();
    }

    public void AddPackage(string packageId, byte[] data)
    {
      lock (_lockObject)
      {
        _packages[packageId] = data;
      }
    }

    public void RemovePackage(string packageId)
    {
      lock (_lockObject)
      {
        _packages.Remove(packageId);
      }
    }

    private byte[] GetPackage(string packageId)
    {
      lock (_lockObject)
      {
        return _packages[packageId];
      }
    }

    /// <summary>
    /// Returns up to count bytes starting at offset; e.g. a 2500-byte package with offset 2048 and
    /// count 1024 yields 452 bytes. An unknown id makes the dictionary throw KeyNotFoundException.
    /// </summary>
    public byte[] GetChunk(string packageId, int offset, int count)
    {
      var package = GetPackage(packageId);
      var length = Math.Min(count, package.Length - offset);
      var result = new byte[length];

      Array.Copy(package, offset, result, 0, length);
      return result;
    }
  }
}
