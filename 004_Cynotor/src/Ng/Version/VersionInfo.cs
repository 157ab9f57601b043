/*
 * Holds the library name and numeric version as compile-time constants.
 */
using System;

namespace Cynotor.Ng.Version
{
  public class VersionInfo
  {
    public const string LIBRARY_NAME = "cynotor.framework";
    public const int LIBRARY_VERSION = 1108;
  }
}
