using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Monitor.ShellEventHook.Utils
{
    /// <summary>
    /// Turns process names, window titles and web addresses into short labels, so the same
    /// application or site is always recorded under one key.
    /// </summary>
    public static class SanitiseExtensions
    {
        /// <summary>
        /// Keeps only the text after the last backslash. For example "C:\Apps\Word.exe" becomes
        /// "word.exe". A name whose only backslash is at index 0 is left whole apart from
        /// lower-casing.
        /// </summary>
        public static string SanitiseProcessName(string processName)
        {
            try
            {
                if (!string.IsNullOrEmpty(processName))
                {
                    if (processName.LastIndexOf('\\') > 0)
                    {
                        int length = processName.Length - processName.LastIndexOf('\\');
                        processName = processName.Substring(processName.LastIndexOf('\\'), length).Replace("\\", string.Empty);
                    }
                }
                // Any name ending in "mail.exe" collapses to one label. The regex dot matches any
                // character, so "hotmailXexe" also matches. The check runs before lower-casing and
                // is case-sensitive.
                if (Regex.IsMatch(processName, "mail.exe$"))
                {
                    return "mail.exe";
                }

                return processName.ToLower().Trim();
            }
            catch (Exception)
            {
                return processName?.ToLower().Trim();
            }
        }
        
        public static string SanitiseApplicationTitle (string processname, string applicationTitle)
        {
            try
            {
                if (!string.IsNullOrEmpty(applicationTitle))
                {
                    // A title of "main" from agentrak.exe is cleared and returned empty instead of
                    // being recorded as a title.
                    if (applicationTitle.ToLower() == "main" && processname.ToLower() == "agentrak.exe")
                    {
                        applicationTitle = string.Empty;
                    }
                    else
                    {
                        if (Regex.IsMatch(applicationTitle, "mail.exe$"))
                        {
                            return "mail.exe";
                        }
                        
                        // Strips a trailing " - <process name without .exe>", ignoring case. For
                        // example "Report - Excel" from excel.exe becomes "Report". Any title
                        // containing " - " returns here, even when nothing is removed, so the pipe
                        // and backslash rules below never see it.
                        if (applicationTitle.LastIndexOf(" - ") > 0)
                        {
                            return Regex.Replace(applicationTitle, "(?i) - " + Regex.Escape(processname.Replace(".exe", string.Empty)) + "$", string.Empty);
                        }
                        
                        if (applicationTitle.LastIndexOf('|') > 0)
                        {
                            // For Slack call or "new items" titles, everything from the last '|'
                            // onward is dropped. The trailing space before the bar is kept.
                            if (processname.ToLower() == "slack.exe" && (applicationTitle.ToLower().Contains("slack | calling") || applicationTitle.ToLower().Contains("slack | slack call") || applicationTitle.ToLower().EndsWith("new items")))
                            {

                                int length = applicationTitle.LastIndexOf('|');
                                return applicationTitle.Substring(0, length);
                            }
                        }
                        else if (applicationTitle.LastIndexOf('\\') > 0)
                        {
                            int length = applicationTitle.Length - applicationTitle.LastIndexOf('\\');
                            return applicationTitle.Substring(applicationTitle.LastIndexOf('\\'), length).Replace("\\", string.Empty).Replace(".exe", string.Empty).Trim();

                        }
                    }                    
                }
                // The null or empty title passes through unchanged, as does the cleared agentrak
                // value.
                return applicationTitle;
            }
            catch (Exception)
            {
                return applicationTitle;
            }

        }

        public static string SanitiseWebsiteTitle (string windowTitle)
        {
            try
            {
                if (!string.IsNullOrEmpty(windowTitle))
                {
                    windowTitle = windowTitle.Replace(" - Google Chrome", string.Empty);
                    // The work-profile Edge suffix must be removed before the plain Edge suffix.
                    // Otherwise " - Work" would remain. Both contain a zero-width space after
                    // "Microsoft".
                    windowTitle = windowTitle.Replace(" - Work - Microsoft\u200B Edge", string.Empty);
                    windowTitle = windowTitle.Replace(" - Microsoft\u200B Edge", string.Empty);                    
                    // Firefox titles use an en dash or an em dash, so both forms are removed.
                    windowTitle = windowTitle.Replace(" – Mozilla Firefox", string.Empty);
                    windowTitle = windowTitle.Replace(" — Mozilla Firefox", string.Empty);
                    windowTitle = windowTitle.Replace(" - Internet Explorer", string.Empty);

                    // Titles such as "Site and 2 more pages" are cut at the last "and", giving
                    // "Site".
                    if (Regex.IsMatch(windowTitle, "more page.?"))
                    {
                        if (windowTitle.LastIndexOf("and") > 0)
                        {
                            windowTitle = windowTitle.Substring(0, windowTitle.LastIndexOf("and")).Trim();


                        }
                    }
                    return windowTitle.Trim();
                }

                return windowTitle;
            }
            catch (Exception)
            {
                return windowTitle;
            }
        }

        public static string SanitiseWebsiteUrl(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                if (Regex.IsMatch(url, "^(https?|ftp)://"))
                {
                    if (url.IndexOf('/') != -1)
                    {
                        string hostAndPath = url.Substring(url.IndexOf("//") + 2, url.Length - url.IndexOf("//") - 2);
                        if (hostAndPath.IndexOf('/') != -1)
                        {
                            url = hostAndPath.Substring(0, hostAndPath.IndexOf('/'));
                        }
                        else
                        {
                            url = hostAndPath;
                        }
                    }
                }
                else if (Regex.IsMatch(url, "^[a-z|A-Z]:/"))
                {
                    url = "LocalFile";
                }
                else
                {
                    if (url.IndexOf('/') != -1)
                    {
                        url = url.Substring(0, url.IndexOf('/'));
                    }
                }
                if (Regex.IsMatch(url, "^www\\d*\\."))
                {
                    url = url.Substring(url.IndexOf(".") + 1, url.Length - url.IndexOf(".") - 1);
                }
            }
            return url;
        }

        /// <summary>
        /// Like SanitiseWebsiteUrl, but lower-cases first and maps empty input and non-address text
        /// such as search terms to "NewTab".
        /// </summary>
        public static string UrlToIdentifier(string url, string windowTitle)
        {
            if (!string.IsNullOrEmpty(url))
            {
                url = url.ToLower().Trim();
                if (Regex.IsMatch(url, "^(https?|ftp)://"))
                {
                    if (url.IndexOf('/') != -1)
                    {
                        string hostAndPath = url.Substring(url.IndexOf("//") + 2, url.Length - url.IndexOf("//") - 2);
                        if (hostAndPath.IndexOf('/') != -1)
                        {
                            url = hostAndPath.Substring(0, hostAndPath.IndexOf('/'));
                        }
                        else
                        {
                            url = hostAndPath;
                        }
                    }
                }
                else if (Regex.IsMatch(url, "^[a-z|A-Z]:/") || url.StartsWith("file:///"))
                {
                    url = "LocalFile";
                }
                else if (Regex.IsMatch(url, "^chrome://") || Regex.IsMatch(url, "^edge://"))
                {
                    if(url.IndexOfNth("/",2) != -1)
                    {
                        url = url.Substring(0, url.IndexOfNth("/", 2));
                    }
                    else
                    {
                        int index = url.IndexOfNth("/", 1);
                        if (index != -1 && index != url.LastIndexOf("/"))
                        {
                            url = url.Substring(0, url.IndexOfNth("/", 1));
                        }
                        
                    }
                }
                else
                {
                    if (url.IndexOf('/') != -1)
                    {
                        url = url.Substring(0, url.IndexOf('/'));
                    }
                    else
                    {
                        if(url.Contains(".pdf"))
                        {
                            return "LocalFile";
                        }

                        var segmentList = url.Split('.');
                        
                        // Title checks run only for addresses without a '/'. A
                        // NullReferenceException is thrown if windowTitle is null.
                        if (windowTitle.ToLower().StartsWith("sigmanet"))
                        {
                            return "SigmaNet";
                        }
                        if (windowTitle.ToLower().StartsWith("bizagi"))
                        {
                            return "Bizagi";
                        }
                        if (windowTitle.ToLower().StartsWith("http://records-hub.example"))
                        {
                            return "http://records-hub.example";
                        }
                        if (windowTitle.ToLower().StartsWith("http://hub.example"))
                        {
                            return "http://hub.example";
                        }
                        if (url.Contains("@") || url.Contains("$") || url.Contains("£"))
                        {
                            return "NewTab";
                        }

                        // A numeric last segment, for example "3.14", or one containing spaces
                        // marks search text rather than a host. Four numbers are an IP address.
                        if (double.TryParse(segmentList[segmentList.Length-1], out _) && !Regex.IsMatch(url, "^\\d+(\\.\\d+){3}$"))
                        {
                            return "NewTab";
                        }
                        if (segmentList[segmentList.Length - 1].Contains(" "))
                        {
                            return "NewTab";
                        }
                        if (url.EndsWith('.'))
                        {
                            return "NewTab";
                        }
                        if (!url.Contains("."))
                        {
                            return "NewTab";
                        }
                    }
                }
                if (Regex.IsMatch(url, "^www\\d*\\."))
                {
                    url = url.Substring(url.IndexOf(".") + 1, url.Length - url.IndexOf(".") - 1);
                }
                return url;
            }
            else
                return "NewTab";
        }

        /// <summary>
        /// Accepts a name that already ends in a dot and three letters. Otherwise it takes the file
        /// name from the path. Any other result is "INVALID". A null processName throws.
        /// </summary>
        public static string SanitiseProcessName (string processName, string path)
        {
            if(Regex.IsMatch(processName, ".*\\.[a-zA-Z]{3}$"))
            {
                return processName;
            }
            else
            {
                if(!string.IsNullOrEmpty(path))
                {
                    if (path.LastIndexOf('\\') > 0)
                    {
                        int length = path.Length - path.LastIndexOf('\\');
                        processName = path.Substring(path.LastIndexOf('\\'), length).Replace("\\", string.Empty);
                        if(Regex.IsMatch(processName, ".*\\.[a-zA-Z]{3}$"))
                        {
                            return processName;
                        }
                        else
                        {
                            return "INVALID";
                        }
                    }
                    else
                    {
                        return "INVALID";
                    }
                }
                else
                {
                    return "INVALID";
                }
            }
        }

        /// <summary>
        /// nth is zero-based. For "a/b/c" with "/", nth 1 gives 3. It returns -1 for a negative nth
        /// or when there are too few matches.
        /// </summary>
        public static int IndexOfNth(this string str, string value, int nth = 0)
        {
            if (nth < 0) return -1;

            int i = str.IndexOf(value);
            for (int j = 0; j < nth; j++)
            {
                if(i == -1) return -1;
                i = str.IndexOf(value, i + 1);
            }
            return i;

        }




    }
}
