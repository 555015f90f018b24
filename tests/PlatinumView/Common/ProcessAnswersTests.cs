using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TableAnswers = PlatinumView.TableAnswers;
using GeneratorAnswers = PlatinumView.GeneratorAnswers;
using Xunit;

namespace Tests.PlatinumView.Common
{
    public class ProcessAnswersTests
    {
        // The stitching page waits for table and generator answers in one set (stitchingpage2
        // allReady, aprReady...), and a process timeout posts 12: no two answers may share a value.
        [Fact]
        public void StitchingAnswersAreDistinctAndApartFromTheTimeout()
        {
            List<int> values = typeof(TableAnswers).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Concat(typeof(GeneratorAnswers).GetFields(BindingFlags.Public | BindingFlags.Static))
                .Select(f => (int)f.GetValue(null)).ToList();

            Assert.Equal(values.Count, values.Distinct().Count());
            Assert.DoesNotContain(12, values);
        }
    }
}
