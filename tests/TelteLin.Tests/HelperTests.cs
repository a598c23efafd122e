/*
 * Exercises the helper classes: building a documentation XML file from routes and merging such
 * files, finding a route's prefix, keeping random values in range and rejecting bad arguments, and
 * logging errors to the console. Test parallelization is turned off because the tests change
 * process-wide state: the static SampleHelper.BaseDir and Console.Out.
 */
using System.Xml;
using TelteLin.BaseRoots;
using TelteLin.Helpers;
using TelteLin.SampleRoots;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelteLin.Tests
{
    /// <summary>
    /// Its method signatures feed the expected member names; Get's int and string parameters become
    /// "Get(System.Int32,System.String)".
    /// </summary>
    public class OrdersController
    {
        public void Get(int id, string name) { }
        public void List() { }
    }

    public class HelperTests
    {
        /// <summary>
        /// Resolves the action by name through reflection, so the string must match a public method
        /// on OrdersController.
        /// </summary>
        private static BaseRoute Route(string action) => new BaseRoute
        {
            ControllerFullName = typeof(OrdersController).FullName,
            ControllerSummary = "订单",
            Display = action,
            DisplaySummary = action + "说明",
            RefMethodInfo = typeof(OrdersController).GetMethod(action)
        };

        [Fact]
        public void GenerateControllerXml_writes_one_type_member_and_a_method_member_per_action_that_merge_reads_back()
        {
            SampleHelper.BaseDir = Directory.CreateTempSubdirectory().FullName;
            // Get is passed twice, yet the assertion below expects a single Get member, so
            // duplicate routes collapse into one entry.
            ProjectHelper.GenerateControllerXml(new[] { Route("Get"), Route("List"), Route("Get") });

            var file = Path.Combine(SampleHelper.BaseDir, ProjectHelper.GetProjectName() + ".ling.xml");
            var doc = new XmlDocument();
            doc.Load(file);
            var members = doc.SelectNodes("//member")!.Cast<XmlElement>().ToList();
            var controller = typeof(OrdersController).FullName;
            // Expected order is the type member first, then one method member per distinct action
            // in first-seen order.
            Assert.Equal(new[] { $"T:{controller}", $"M:{controller}.Get(System.Int32,System.String)", $"M:{controller}.List()" },
                members.Select(m => m.GetAttribute("name")));
            Assert.Equal(new[] { "id", "name" }, members[1].SelectNodes("param")!.Cast<XmlElement>().Select(p => p.GetAttribute("name")));
            Assert.Equal("Get说明", members[1]["summary"]!.InnerText);

            // The expected count is 6: the missing path contributes nothing, and the file listed
            // twice is not deduplicated, so its 3 members count twice.
            var merged = ProjectHelper.MergeXmlDocuments(new[] { file, Path.Combine(SampleHelper.BaseDir, "missing.xml"), file });
            Assert.Equal("MergedRoot", merged.DocumentElement!.Name);
            Assert.Equal(6, merged.SelectNodes("//member")!.Count);
        }

        [Fact]
        public void QueryRouteApiPrefix_returns_the_segments_before_the_controller()
        {
            Assert.Equal("api/v1", ProjectHelper.QueryRouteApiPrefix("api/v1/Orders/Get", "Orders"));
            // A route that does not contain the controller name yields an empty prefix.
            Assert.Equal(string.Empty, ProjectHelper.QueryRouteApiPrefix("api/v1/Users/Get", "Orders"));
        }

        [Fact]
        public void RandomHelper_values_stay_in_their_ranges()
        {
            for (var i = 0; i < 500; i++)
            {
                // The upper bound is exclusive, so Next(5, 8) gives 5, 6 or 7.
                Assert.InRange(RandomHelper.Next(5, 8), 5, 7);
                Assert.InRange(RandomHelper.Next(3), 0, 2);
                Assert.InRange(RandomHelper.NextDouble(), 0.0, 1.0);
                Assert.True(RandomHelper.Next() >= 0);
            }
            // With equal bounds, Next returns that bound instead of throwing.
            Assert.Equal(4, RandomHelper.Next(4, 4));
            Assert.Equal(16, RandomHelper.NextBytes(16).Length);
            Assert.Matches("^[A-Za-z0-9]{32}$", RandomHelper.NextString(32));
            // The returned string uses only the digits 1 to 9, never 0.
            Assert.Matches("^[1-9]{12}$", RandomHelper.NextInt(12));
        }

        [Fact]
        public void RandomHelper_rejects_bad_arguments()
        {
            Assert.Throws<ArgumentException>(() => RandomHelper.Next(8, 5));
            Assert.Throws<ArgumentException>(() => RandomHelper.Next(0));
            Assert.Throws<ArgumentException>(() => RandomHelper.NextBytes(-1));
            Assert.Throws<ArgumentException>(() => RandomHelper.NextString(-1));
            Assert.Throws<ArgumentException>(() => RandomHelper.NextInt(-1));
        }

        [Fact]
        public void LoggerHelper_writes_the_message_and_a_separator_to_the_console()
        {
            // The console writer is restored in finally, so later tests still write to the real
            // console even if ErrorLog throws.
            var original = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                LoggerHelper.ErrorLog("数据库连接失败");
            }
            finally
            {
                Console.SetOut(original);
            }
            // RemoveEmptyEntries drops blank lines, leaving exactly the message and a separator of
            // 57 '=' characters.
            Assert.Equal(new[] { "数据库连接失败", new string('=', 57) }, output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
