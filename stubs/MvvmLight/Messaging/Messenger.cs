// Stand-in for MVVM Light's GalaSoft.MvvmLight.Messaging.IMessenger/Messenger (delivers a message to the recipients registered for its type).
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalaSoft.MvvmLight.Messaging
{
    public interface IMessenger
    {
        void Register<TMessage>(object recipient, Action<TMessage> action);

        void Send<TMessage>(TMessage message);
    }

    public class Messenger : IMessenger
    {
        private static readonly Lazy<Messenger> DefaultInstance = new Lazy<Messenger>(() => new Messenger());

        private readonly List<(Type Type, object Recipient, Delegate Action)> _registrations = new List<(Type, object, Delegate)>();

        public static IMessenger Default => DefaultInstance.Value;

        public void Register<TMessage>(object recipient, Action<TMessage> action)
        {
            lock (_registrations)
            {
                // This stub holds recipients and their actions strongly and never removes them;
                // MVVM Light's Messenger holds them through weak references.
                _registrations.Add((typeof(TMessage), recipient, action));
            }
        }

        public void Send<TMessage>(TMessage message)
        {
            List<Action<TMessage>> actions;
            lock (_registrations)
            {
                actions = _registrations.Where(r => r.Type == typeof(TMessage)).Select(r => (Action<TMessage>)r.Action).ToList();
            }

            foreach (var action in actions)
            {
                action(message);
            }
        }
    }
}
