using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace HPResourceInstance.Abstractions
{
    public class TextFormatHelper
    {
        [Flags]
        public enum RunTypeEnum
        {
            Unknown = 0x00,
            Regular = 0x01,
            Bold = 0x02,
            Italic = 0x04,
            Underline = 0x08,
            Hyperlink = 0x10,
            Glyph = 0x20,
        }
        public class TextRun
        {
            public RunTypeEnum RunType;
            public string RunValue;
            public string RunParam;
            public override string ToString()
            {
                return string.Format("[{0}] of type:{1} param:{2}", this.RunValue, this.RunType, this.RunParam);
            }
        }

        //Regular expression for bold, italic, underline, hyperlink with and without underline, and runs with font
        private const string regexStr = "<Bold>(.*?)</Bold>|<Italic>(.*?)</Italic>|<Underline>(.*?)</Underline>|<Hyperlink(\\sNavigateUri=['\"]([^'\"]+)['\"]|\\sUnderlineStyle=['\"]([^'\"]+)['\"]+)+>(.*?)\\</Hyperlink>|<Run\\s+FontFamily=['\"]([^'\"]+)['\"]+>(.*?)\\</Run>";

        //Recursive find formatting and return list of TextRun in the target string.
        public static List<TextRun> FormatString(string formattedText)
        {
            var listRuns = new List<TextRun>();
            FindMatches(formattedText, RunTypeEnum.Regular, listRuns);
            return listRuns;
        }

        /**
         * Recursive find regex match in the given string, and return list of TextRun
         * @param originalString, the string to search for
         * @param currentType, the current type of Match 
         * @param runs, a list of result. This should only be passed in by recursive call from this function to avoid cleanup 
        */
        private static List<TextRun> FindMatches(string originalString, RunTypeEnum currentType, List<TextRun> runs)
        {
            // Lazy .*? makes each tag pair close at its nearest end tag, so nested tags of the
            // same kind pair up wrongly, e.g. <Bold>a<Bold>b</Bold>c</Bold>.
            var matches = new Regex(regexStr).Matches(originalString);
            // One pending run object is reused until it has been added to the list, since adding a
            // reference and then changing it would alter that entry.
            var unstyleTextRun = new TextRun();
            var lastIndex = 0;
            var foundInnerFormat = false;

            if (matches != null)
            {

                foreach (Match m in matches)
                {
                    unstyleTextRun.RunType = currentType;
                    unstyleTextRun.RunParam = string.Empty;
                    // Text between the previous match and this one keeps the enclosing style; for
                    // "x<Bold>y</Bold>z" it yields "x" Regular, "y" Bold, "z" Regular.
                    unstyleTextRun.RunValue = originalString.Substring(lastIndex, m.Index - lastIndex);
                    //only add unstyle text if it is not empty
                    if (!unstyleTextRun.RunValue.Equals(string.Empty))
                    {
                        runs.Add(unstyleTextRun);
                        foundInnerFormat = true;
                    }

                    //find the first matched inner match until there is no more inner match
                    //check match for bold, italic, underline, hyperlink and glyph
                    runs = Match2TextRun(m, currentType, runs);

                    // Moving past the whole match keeps tag text out of the following plain run.
                    lastIndex = m.Index + m.Length;

                    //if we had found a style, we started a new TextRun          
                    if (foundInnerFormat) unstyleTextRun = new TextRun();
                }
            }

            var lastRun = new TextRun();
            lastRun.RunType = currentType;
            lastRun.RunParam = string.Empty;
            // Trailing text after the final match, or the whole string when there is no match,
            // becomes a run of the current style; empty input yields no runs.
            lastRun.RunValue = originalString.Substring(lastIndex, originalString.Length - lastIndex);
            if (!lastRun.RunValue.Equals(string.Empty))
            {
                runs.Add(lastRun);
            }

            return runs;
        }

        /**
         * Convert Match to TextRun
         * @param match, Match to convert from
         * @param currentType, the current type of Match
         * @param runs, the target list of found Text Run
         */
        private static List<TextRun> Match2TextRun(Match match, RunTypeEnum currentType, List<TextRun> runs)
        {
            var run = new TextRun();

            var groups = match.Groups;

            // Only the first non-empty group is used; group numbering follows the regex order, so
            // reordering alternatives in regexStr breaks these indexes.
            for (var i = 1; i < groups.Count; i++)
            {
                if (!string.IsNullOrEmpty(groups[i].Value))
                {
                    //initialize run param as empty string
                    run.RunParam = string.Empty;
                    run.RunValue = groups[i].Value;

                    if (i == 1) run.RunType = RunTypeEnum.Bold;
                    else if (i == 2) run.RunType = RunTypeEnum.Italic;
                    else if (i == 3) run.RunType = RunTypeEnum.Underline;
                    else if (i == 4)
                    {
                        run.RunType = RunTypeEnum.Hyperlink;
                        // Group 5 is the NavigateUri value and group 7 the link text; group 6
                        // (UnderlineStyle) is never read.
                        run.RunParam = groups[5].Value;
                        run.RunValue = groups[7].Value;
                    }
                    else if (i == 8)
                    {
                        run.RunType = RunTypeEnum.Glyph;
                        run.RunParam = groups[8].Value;
                        run.RunValue = groups[9].Value;
                    }

                    //if it's nested format
                    if (currentType != RunTypeEnum.Regular && currentType != RunTypeEnum.Unknown)
                    {
                        // OR-ing the flags keeps the outer styles, so bold inside italic becomes
                        // Bold | Italic.
                        run.RunType = run.RunType | currentType;
                    }

                    //recursive search until there is no match for inner format
                    if (run.RunValue.Contains("<"))
                    {
                        //use the value of the outer match to find the inner matches
                        return FindMatches(run.RunValue, run.RunType, runs);
                    }

                    if (!run.RunValue.Equals(string.Empty))
                    {
                        runs.Add(run);
                    }
                    // Only one group can carry the match, so the scan stops after it.
                    break;
                }
            }
            return runs;
        }
    }
}
