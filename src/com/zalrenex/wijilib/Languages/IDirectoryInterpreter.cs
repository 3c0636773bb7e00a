/*
 * Contract for reading a directory listing held in a DirStruct. Each line-level query takes begin
 * and end bounds and a short-listing flag. hasFileSystem and hasDirectories report what the device
 * supports.
 */
using System;

namespace com.zalrenex.wijilib.Languages
{
    public interface IDirectoryInterpreter
    {
        bool isFileLine(bool shortDir, DirStruct dir, int begin, int end);
        bool isDir(bool shortDir, DirStruct dir, int begin, int end);
        int getSize(bool shortDir, DirStruct dir, int begin, int end);
        DateTime getDate(bool shortDir, DirStruct dir, int begin, int end);
        string getName(bool shortDir, DirStruct dir, int begin, int end);
        bool isDataFile(DirStruct dir, int begin, int end, string sensorName);
        bool hasFileSystem();
        bool hasDirectories();
    }
}
