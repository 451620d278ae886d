/*
 * Builds and saves a version list for the folder in the first argument, checks it against the list
 * read back, optionally checks it against one fetched from a server, and logs the last outcome.
 */
using System;
using SoftUpdater.Core;

namespace SoftUpdater.Example
{
    /// <summary>
    /// 示例：Example.exe 目录 [服务器|端口|执行文件名|更新地址前缀|更新方式]
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            FileVersionListBuilder builder = new FileVersionListBuilder();
            // Build raises MaxValueGet with the count of files found, FileGet for each file it
            // lists and BuildOk with the finished list.
            builder.MaxValueGet += count => Console.WriteLine("MaxValueGet: " + count);
            builder.FileGet += file => Console.WriteLine("FileGet: " + file);
            builder.BuildOk += list => Console.WriteLine("BuildOk: " + list.List.Count + " files");

            //构建并保存本地版本文件
            FileVersionList localList = builder.Build(args[0]);
            // Save must come before LoadLocal, which reads the version file written into the same
            // folder.
            localList.Save();
            string outcome = "local list equals built list: " + builder.LoadLocal(args[0]).Equals(localList);
            Console.WriteLine(outcome);

            //加载服务器端版本信息
            if (args.Length > 1)
            {
                VersionBehavior behavior = VersionBehavior.CreateVersionBehavior(args[1]);
                if (behavior == null)
                {
                    outcome = "bad update behaviour: " + args[1];
                }
                else
                {
                    Console.WriteLine("Url: " + behavior.Url);
                    outcome = "server list equals local list: " + builder.LoadServer(behavior.Url).Equals(localList);
                }
                Console.WriteLine(outcome);
            }
            VersionBehavior.WriteLog(outcome);
        }
    }
}
