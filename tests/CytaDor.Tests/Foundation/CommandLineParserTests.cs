/*
 * Checks that CommandLine<int> picks one of two registered commands from the switches on the
 * command line. It fills that command's parameter class through the Switch, Parameter and Required
 * attributes and returns the command's result as the exit code. Both commands record what they
 * receive, so the tests can see which one ran and with which values, or that neither ran when
 * parsing fails.
 */
using System;
using System.Threading.Tasks;
using CytaDor.CommandLineParser;
using CytaDor.CommandLineParser.ParameterAttributes;
using Xunit;

namespace CytaDor.Tests.Foundation
{
    public class CommandLineParserTests
    {
        public class FlashParameters
        {
            [Switch("flash")]
            [Required]
            public bool Flash { get; set; }

            [Parameter("file")]
            [Required]
            public string File { get; set; }

            [Switch("force")]
            public bool Force { get; set; }

            [Parameter("retries")]
            public int Retries { get; set; }
        }

        public class ListParameters
        {
            [Switch("list")]
            [Required]
            public bool List { get; set; }
        }

        private class FlashCommand : AsyncCommand<int, FlashParameters>
        {
            public FlashParameters Received { get; private set; }

            public override Task<int> InvokeAsync(FlashParameters parameters)
            {
                Received = parameters;
                return Task.FromResult(3);
            }
        }

        private class ListCommand : AsyncCommand<int, ListParameters>
        {
            public ListParameters Received { get; private set; }

            public override Task<int> InvokeAsync(ListParameters parameters)
            {
                Received = parameters;
                return Task.FromResult(4);
            }
        }

        /// <summary>
        /// The factories given to AddCommand return these same instances, so Received can be read
        /// after InvokeAsync. xUnit makes a new test class for every test, so both start out null.
        /// </summary>
        private readonly FlashCommand flash = new FlashCommand();
        private readonly ListCommand list = new ListCommand();

        private CommandLine<int> CreateCommandLine() =>
            new CommandLine<int>().AddCommand(() => list).AddCommand(() => flash);

        [Fact]
        public async Task Selects_the_command_by_its_switches_and_fills_its_parameters()
        {
            var commandLine = CreateCommandLine();

            // --force is accepted as well as -force, and 0x10 is read as hex, putting 16 into
            // Retries.
            var exit = await commandLine.InvokeAsync(new[] { "-flash", "-file", "fw.zip", "--force", "-retries", "0x10" });

            // 3 is FlashCommand's return value, passed through as the exit code.
            Assert.Equal(3, exit);
            Assert.Equal(typeof(FlashCommand), commandLine.LastCommand);
            Assert.Null(list.Received);
            Assert.True(flash.Received.Flash);
            Assert.Equal("fw.zip", flash.Received.File);
            Assert.True(flash.Received.Force);
            Assert.Equal(16, flash.Received.Retries);
        }

        /// <summary>
        /// -verbose matches no parameter of the flash command; on its own it selects no command at
        /// all; and -flash -force lacks the required -file.
        /// </summary>
        [Theory]
        [InlineData(typeof(UnknownArgumentException), new[] { "-flash", "-file", "fw.zip", "-verbose" })]
        [InlineData(typeof(NoMatchingCommandException), new[] { "-verbose" })]
        [InlineData(typeof(MissingRequiredParameterException), new[] { "-flash", "-force" })]
        public async Task Rejects_unknown_arguments_and_missing_required_parameters(Type expected, string[] args)
        {
            // Record.ExceptionAsync captures the exception instead of failing the test, and IsType
            // requires that exact type.
            var exception = await Record.ExceptionAsync(() => CreateCommandLine().InvokeAsync(args));

            Assert.IsType(expected, exception);
            // Both Received values stay null, so the error is raised before either command's
            // InvokeAsync runs.
            Assert.Null(flash.Received);
            Assert.Null(list.Received);
        }
    }
}
