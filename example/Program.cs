// Example.exe <job> <arguments...>: calls that job of StatService (submitUser) or SubmitService
// with the arguments given, in order, and prints what it returns.
using System;
using System.Linq;
using System.Reflection;
using Statistic;
using SubmitHelper;

namespace Example
{
    class Program
    {
        static int Main(string[] args)
        {
            object service = args.Length > 0 && args[0] == "submitUser" ? (object)new StatService() : new SubmitService();
            MethodInfo job = args.Length > 0 ? service.GetType().GetMethod(args[0], BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly) : null;
            if (job == null || job.GetParameters().Length != args.Length - 1)
            {
                Console.Error.WriteLine("usage: Example.exe submitUser|submitSeoHistory|submitIcp|submitSeoData|submitKeyWords|submitWords <arguments...>");
                return 2;
            }
            Console.WriteLine(job.Invoke(service, args.Skip(1).ToArray<object>()));
            return 0;
        }
    }
}
