/*
 * Checks that NotifyTaskCompletion wraps a task factory that throws as an already completed,
 * faulted task whose ErrorMessage is the exception's message.
 */
using System;
using System.Threading.Tasks;
using evrorio.corelib.asyncex;
using Xunit;

namespace evrorio.tests
{
    public sealed class NotifyTaskCompletionTests
    {
        [Fact]
        public void AFactoryThatThrowsLeavesAFaultedTaskWithItsError()
        {
            var completion = new NotifyTaskCompletion<int>(() => throw new InvalidOperationException("no task"));

            Assert.True(completion.TaskCompletion.IsCompleted);
            Assert.True(completion.IsFaulted);
            Assert.Equal("no task", completion.ErrorMessage);
        }
    }
}
