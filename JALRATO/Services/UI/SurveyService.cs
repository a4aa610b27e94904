using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JALRATO.Services.UI
{
    /// <summary>
    /// Asks the questions of an XML survey. With no dialog handed in (an unattended run) the given default answers are the answers.
    /// </summary>
    public static class SurveyService
    {
        public static Func<string, Dictionary<string, string>, Task<Dictionary<string, string>>> Survey { get; set; }

        public static Task<Dictionary<string, string>> SurveyByXMLAsync(string pXml, Dictionary<string, string> pAnswers)
            => Survey != null ? Survey(pXml, pAnswers) : Task.FromResult(pAnswers);
    }
}
