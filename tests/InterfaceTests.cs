/*
 * Checks the dispatcher's status code and message for an empty, unknown or incomplete request. It
 * also checks two simple query jobs: whether the workbook is a consolidator, which is read from a
 * custom document property, and the name of a base case.
 */
using Xunit;
using Office = Microsoft.Office.Core;

namespace FuturePerfect.Tests
{
    public class InterfaceTests
    {
        [Fact]
        public void BadRequestsGiveTheirCodes()
        {
            var h = new Host();
            h.Call("");
            Assert.Equal(1, h.RC);
            Assert.Equal("DLL Process request with null function", h.Message);
            h.Call("noSuchJob");
            Assert.Equal(2, h.RC);
            Assert.Contains("noSuchJob", h.Message);
            // beforeSave called without its saveAsUI argument gives code 4, and result slots 0 and
            // 11 then read as empty strings.
            h.Call("beforeSave");
            Assert.Equal(4, h.RC);
            Assert.Equal("", h.Results(0));
            Assert.Equal("", h.Results(11));
        }

        [Fact]
        public void IsConsolidatorFollowsTheDocumentProperty()
        {
            var h = new Host();
            // The sample model starts without the property set to TRUE, so the first answer is
            // false until the test writes it.
            Assert.Equal(false, h.Call("isConsolidator"));
            ((Office.DocumentProperties)h.Book.CustomDocumentProperties)["FuturePerfectIsConsolidator"].Value = "TRUE";
            Assert.Equal(true, h.Call("isConsolidator"));
            Assert.Equal(0, h.RC);
        }

        [Fact]
        public void CaseNameComesFromTheReferenceSheet()
        {
            var h = new Host();
            Assert.Equal(CaseTwo, h.Call("caseName", "Case", 2));
            Assert.Equal(0, h.RC);
            // An unknown case number still returns a name, built from the word Case and the
            // number.
            Assert.Equal("Case 9", h.Call("caseName", "Case", 9));
        }

        private const string CaseTwo = "Stretch Case";
    }
}
