/*
 * Checks which folder paths FileUtility.isValidPath accepts, and how compiler arguments are
 * filtered for the target and references quoted.
 */
using System;
using System.IO;
using FileEditing;
using Microsoft.FSharp.Collections;
using Refunctor;
using Xunit;

namespace Refunctor.Tests
{
    public class RuleTests
    {
        [Fact]
        public void OptionsWindowAcceptsOnlyAnExistingFolder()
        {
            // A fresh GUID name gives a folder that cannot exist yet, so one path is checked both
            // before and after creation.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Assert.False(FileUtility.isValidPath(folder));
            Directory.CreateDirectory(folder);
            try
            {
                Assert.True(FileUtility.isValidPath(folder));
                Assert.False(FileUtility.isValidPath("  "));
                Assert.False(FileUtility.isValidPath(folder + "\0bad"));
            }
            finally
            {
                Directory.Delete(folder);
            }
        }

        [Fact]
        public void CompilerArgumentsKeepTheTargetAndQuoteReferences()
        {
            var pick = new FileOperations.TargetOptionFilter();
            // --targetprofile:mscorlib shares the prefix but must not count as the target; only
            // --target:library is picked.
            Assert.Equal("--target:library", SeqModule.TryPick(pick, "-g --targetprofile:mscorlib --target:library".Split(' ')).Value);
            Assert.Null(SeqModule.TryPick(pick, " -g --debug:full --targetprofile:mscorlib ".Split(' ')));

            // The path holds a space, so it must come back quoted.
            Assert.Equal("-r:\"/my libs/A.dll\"", new FileOperations.ReferenceArgFormatter().Invoke(new AsmRef("/my libs/A.dll")));
        }
    }
}
