/*
 * Delegate type that takes a target file string and a local file string and returns a Boolean.
 */
namespace MIVETRO.Web.Download
{
    using System;

    public delegate Boolean CompareFileSize(string targetFile, string localFile);
}
