/*
 * Tree node: a directory name plus linked lists of its file names and nested child directories.
 */
using System.Collections.Generic;

namespace PlatinumView
{
    public class FTPDirectory
    {
        public string directoryName;
        public LinkedList<string> fileNames = new LinkedList<string>();
        public LinkedList<FTPDirectory> subDirectories = new LinkedList<FTPDirectory>();
    }
}
