using System;
using Monitor.ShellEventHook;
using Monitor.ShellEventHook.Events;
using Monitor.ShellEventHook.Utils;
using Xunit;

namespace Monitor.ShellEventHook.Tests
{
    public class SanitiseTests
    {
        [Fact]
        public void ProcessLabelIsTheLowerCaseFileName()
        {
            Assert.Equal("winword.exe", SanitiseExtensions.SanitiseProcessName(@"C:\Program Files\Office\WINWORD.EXE"));
        }

        [Theory]
        [InlineData("hotmail.exe", "mail.exe")]
        [InlineData(@"C:\Apps\hxmail.exe", "mail.exe")]
        [InlineData("HOTMAIL.EXE", "hotmail.exe")]
        [InlineData(@"\Notepad.exe", @"\notepad.exe")]
        public void ProcessLabelRules(string name, string expected)
        {
            Assert.Equal(expected, SanitiseExtensions.SanitiseProcessName(name));
        }

        [Fact]
        public void ProcessFileNameComesFromThePath()
        {
            Assert.Equal("chrome.exe", SanitiseExtensions.SanitiseProcessName("chrome", @"C:\Google\Chrome\chrome.exe"));
        }

        [Theory]
        [InlineData("slack.exe", @"C:\Slack\slack", "slack.exe")]
        [InlineData("chrome", @"C:\Google\Chrome\chrome", "INVALID")]
        [InlineData("chrome", "chrome.exe", "INVALID")]
        [InlineData("chrome", "", "INVALID")]
        public void ProcessFileNameRules(string name, string path, string expected)
        {
            Assert.Equal(expected, SanitiseExtensions.SanitiseProcessName(name, path));
        }

        [Fact]
        public void ApplicationTitleLosesTheProcessSuffix()
        {
            Assert.Equal("Report", SanitiseExtensions.SanitiseApplicationTitle("excel.exe", "Report - EXCEL"));
        }

        [Theory]
        [InlineData("agentrak.exe", "Main", "")]
        [InlineData("outlook.exe", "Inbox - hotmail.exe", "mail.exe")]
        [InlineData("code.exe", "Notes - Word", "Notes - Word")]
        [InlineData("slack.exe", "Slack | Calling | Team", "Slack | Calling ")]
        [InlineData("slack.exe", "Team | 3 new items", "Team ")]
        [InlineData("slack.exe", "general | Team", "general | Team")]
        [InlineData("explorer.exe", @"C:\Tools\setup.exe", "setup")]
        [InlineData("explorer.exe", null, null)]
        public void ApplicationTitleRules(string process, string title, string expected)
        {
            Assert.Equal(expected, SanitiseExtensions.SanitiseApplicationTitle(process, title));
        }

        [Fact]
        public void WebsiteTitleLosesTheBrowserSuffix()
        {
            Assert.Equal("News", SanitiseExtensions.SanitiseWebsiteTitle("News - Google Chrome"));
        }

        [Theory]
        [InlineData("Docs - Work - Microsoft\u200B Edge", "Docs")]
        [InlineData("Docs - Microsoft\u200B Edge", "Docs")]
        [InlineData("Docs – Mozilla Firefox", "Docs")]
        [InlineData("Docs — Mozilla Firefox", "Docs")]
        [InlineData("Docs - Internet Explorer", "Docs")]
        [InlineData("Mail and 2 more pages - Google Chrome", "Mail")]
        public void WebsiteTitleRules(string title, string expected)
        {
            Assert.Equal(expected, SanitiseExtensions.SanitiseWebsiteTitle(title));
        }

        [Fact]
        public void WebsiteHostIsTakenFromTheAddress()
        {
            Assert.Equal("example.com", SanitiseExtensions.SanitiseWebsiteUrl("https://www.example.com/a/b?c=1"));
        }

        [Theory]
        [InlineData("ftp://files.example.com/pub", "files.example.com")]
        [InlineData("http://example.com", "example.com")]
        [InlineData("C:/Users/me/report.html", "LocalFile")]
        [InlineData("www.example.com/page", "example.com")]
        public void WebsiteHostRules(string url, string expected)
        {
            Assert.Equal(expected, SanitiseExtensions.SanitiseWebsiteUrl(url));
        }

        [Fact]
        public void WebsiteIdentifierIsTheLowerCaseHost()
        {
            Assert.Equal("example.com", SanitiseExtensions.UrlToIdentifier("HTTPS://WWW.Example.com/Path", "Example"));
        }

        [Theory]
        [InlineData("chrome://settings/people", "chrome://settings")]
        [InlineData("edge://newtab/", "edge://newtab")]
        [InlineData("chrome://newtab", "chrome://newtab")]
        [InlineData("file:///C:/docs/a.html", "LocalFile")]
        [InlineData("c:/docs/a.html", "LocalFile")]
        [InlineData("report.pdf", "LocalFile")]
        [InlineData("", "NewTab")]
        [InlineData("what is 3.14", "NewTab")]
        [InlineData("weather today", "NewTab")]
        [InlineData("me@example.com", "NewTab")]
        [InlineData("example.", "NewTab")]
        [InlineData("intranet", "NewTab")]
        [InlineData("www.example.com", "example.com")]
        public void WebsiteIdentifierRules(string url, string expected)
        {
            Assert.Equal(expected, SanitiseExtensions.UrlToIdentifier(url, "Title"));
        }

        [Theory]
        [InlineData("a/b/c", 0, 1)]
        [InlineData("a/b/c", 1, 3)]
        [InlineData("a/b/c", 2, -1)]
        [InlineData("a/b/c", -1, -1)]
        public void IndexOfNthIsZeroBased(string text, int nth, int expected)
        {
            Assert.Equal(expected, text.IndexOfNth("/", nth));
        }

        [Fact]
        public void TaskEventReachesItsHandler()
        {
            TaskProcessEvent received = null;
            EventHandler<TaskProcessEventArgs> handler = (sender, e) => received = e.TaskProcessEvent;
            var taskEvent = new TaskProcessEvent { EventType = TaskEventType.TaskActivated, ProcessName = "excel.exe", WindowTitle = "Report" };

            handler(this, new TaskProcessEventArgs(taskEvent));

            Assert.Same(taskEvent, received);
            Assert.Equal(TaskEventType.TaskActivated, received.EventType);
        }
    }
}
