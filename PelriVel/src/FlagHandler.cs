/*
 * Stores a boolean flag as the presence of a file. Setting the flag writes an empty file at
 * FlagPath, clearing it deletes that file, and IsFlagActive checks whether the file exists.
 */
using System;
using System.IO;

namespace PelriVel
{
    public class FlagHandler : IFlagHandler
    {
        public string FlagPath { get; }

        public FlagHandler(string flagPath)
        {
            // A null path is rejected at construction.
            FlagPath = flagPath ?? throw new NullReferenceException("flagPath can't be null");
        }
        
        public bool IsFlagActive => File.Exists(FlagPath);

        public void SetFlag(bool isActive)
        {
            if (isActive)
                Utilities.Save(FlagPath, "");
            else
                Utilities.SafeDelete(FlagPath);
        }
    }
}
