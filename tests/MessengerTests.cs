/*
 * Checks that Messenger routes each message only to the handlers registered for its exact type.
 */
using System.Collections.Generic;
using launcher.Messages;
using Xunit;

namespace launcher.Tests
{
    public class MessengerTests
    {
        [Fact]
        public void DeliversEachMessageToTheHandlersOfItsTypeOnly()
        {
            // A new instance rather than Messenger.Default keeps MainView's handlers and other
            // tests out of the result.
            var messenger = new Messenger();
            var closed = new List<ModalCommands>();
            var shown = new List<ModalMessage>();
            messenger.Register<ModalCommands>(closed.Add);
            messenger.Register<ModalMessage>(shown.Add);

            messenger.Send(ModalCommands.Close);
            // A message that no handler is registered for goes nowhere.
            messenger.Send(new ModalViewMessage(null));

            Assert.Equal(new[] { ModalCommands.Close }, closed);
            Assert.Empty(shown);
        }
    }
}
