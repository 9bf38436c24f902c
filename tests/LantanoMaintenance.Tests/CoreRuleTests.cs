/*
 * Unit-tests core rule helpers with every localized text replaced by its own property name and the
 * invariant culture. NameStrings is a DispatchProxy: a string getter returns its name with the
 * get_ prefix removed, and any other member returns a new instance of its return type. A test can
 * therefore compare an outcome with a message key such as ValueEmpty. The constructor installs the
 * proxy and the culture, and xUnit runs it again for each test.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using Lantano.Maintenance.Core;
using Lantano.Maintenance.Core.Entities;
using Xunit;

namespace LantanoMaintenance.Tests
{
    /// <summary>
    /// Rules of the core that the jobs rest on, run through the first commit's code.
    /// </summary>
    public class CoreRuleTests
    {
        /// <summary>Texts come back as their own member names, so a test can tell which message was chosen.</summary>
        public class NameStrings : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                // For the getter get_ValueEmpty this yields ValueEmpty; the test expectations are
                // written as these names.
                return targetMethod.ReturnType == typeof(string) ? targetMethod.Name.Substring("get_".Length) : Activator.CreateInstance(targetMethod.ReturnType);
            }
        }

        public CoreRuleTests()
        {
            // A static, so it stays set after this test, until the next instance sets it again.
            CoreUtils.LocalizedStrings = DispatchProxy.Create<ILocalizedStrings, NameStrings>();
            // Fixes the current culture, so culture-dependent number handling in the core reads
            // "119.5" with a dot.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Theory]
        [InlineData("0123456789ABCDEF0123456789ABCDEF", "01234567-89ab-cdef-0123-456789abcdef")]
        [InlineData("{01234567-89AB-CDEF-0123-456789ABCDEF}", "01234567-89ab-cdef-0123-456789abcdef")]
        [InlineData("01234567-89AB-CDEF-0123-456789ABCDEF", "01234567-89AB-CDEF-0123-456789ABCDEF")]
        [InlineData("", "")]
        [InlineData(null, "")]
        public void CheckGuid_NormalisesOnly32AndBraced38CharIds(string input, string expected)
        {
            // 32 hex digits or a braced 38-character id come back hyphenated and lowercase, a
            // hyphenated 36 stays as given, and empty or null gives empty.
            Assert.Equal(expected, CoreUtils.CheckGuid(input));
        }

        [Theory]
        [InlineData(" ", 120, true, false, "ValueEmpty")]
        [InlineData("120", 120, true, false, "120")]
        [InlineData("119.5", 120, true, true, "119.5")]
        [InlineData("5", 120, false, false, "5")]
        public void CheckLastMetrics_OnlyCounterReadingsMayNotDropBelowPrevious(string value, double prev, bool isReading, bool isRank, string expected)
        {
            // With PrevValue 120 a blank value gives ValueEmpty, a reading of 120 equal to it
            // passes, a ranked 119.5 passes though lower, and a non-reading 5 passes.
            var reading = new MetricsReading("h", "task", isReading, isRank) { PrevValue = prev };
            string outcome = null;
            // Whichever callback runs writes outcome: success gives the number printed
            // invariantly, failure gives the message name from the proxy.
            CoreUtils.CheckLastMetrics(value, reading, v => outcome = v.ToString(CultureInfo.InvariantCulture), s => outcome = s);
            Assert.Equal(expected, outcome);
        }

        static FinishTaskEntity Task(params object[] attributes)
        {
            // Each row has ID and Quantity 100 plus the case's attributes; the callback given for
            // the id does nothing.
            return new FinishTaskEntity(new XElement("row", new XAttribute("ID", "w1"), new XAttribute("Quantity", "100"), attributes), id => { });
        }

        [Fact]
        public void FinishTask_IsNotReadyUntilItsMetricsReadingHasAValue()
        {
            var task = Task(new XAttribute("IsMetricsReading", "1"), new XAttribute("MetricsUom", "h"));
            Assert.False(task.IsReady);

            // A value on the metrics item alone makes the task ready.
            task.MetricsReadingItem.Value = 130;
            Assert.True(task.IsReady);
        }

        [Fact]
        public void FinishTask_CoactionTaskTakesNoMetricsReading()
        {
            // The coaction flag turns off the metrics reading even though IsMetricsReading is 1,
            // so the task is ready at once.
            var task = Task(new XAttribute("IsMetricsReading", "1"), new XAttribute("IsCoaction", "1"));
            Assert.False(task.IsMetricsReading);
            Assert.True(task.IsReady);
        }
    }
}
