// A working replacement of the expo web API (not available here): run with --urls http://127.0.0.1:5080; --event-over or EXPO_EVENT_OVER=1 starts it with the event over.
using System;
using System.Linq;
using Microsoft.Extensions.Hosting;

var url = args.SkipWhile(a => a != "--urls").Skip(1).FirstOrDefault() ?? "http://127.0.0.1:5080";
var server = ExpoServer.Start(url, args.Contains("--event-over") || Environment.GetEnvironmentVariable("EXPO_EVENT_OVER") == "1");
Console.WriteLine("expo server stand-in on " + url + ", event ends " + server.EventEnd.ToLocalTime() + "; Ctrl+C stops it");
server.App.WaitForShutdown();
