/*
 * Acts as a small console host for the connector. Main makes a connector from the factory, binds
 * it to a control made on the main thread, and connects with the first argument or an empty
 * string. It then reads standard input one line at a time. Each line is split on spaces and handed
 * to Execute, which picks the command by its first word and finds the target through the call
 * managements that Open keeps in a static list. Any exception a command throws is printed by its
 * message and the loop goes on, so a bad line never ends the program.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AgatConnector;
using AgatInfinityConnector;

namespace AgatConnector.Example
{
    /// <summary>
    /// Does the host program's part: makes the connector through the factory, connects with the
    /// first argument as connection string, then runs one command a line from standard input.
    /// </summary>
    static class Program
    {
        #region Entry point

        static void Main(String[] args_)
        {
            AgatConnectorFactory factory = new AgatConnectorFactory();
            // The connector is bound to this control, which is created on the thread that runs the
            // input loop.
            _connector = factory.CreateInstance(new Control());
            Console.WriteLine(factory.FactoryName);
            _connector.Connected += (sender_, e_) => Console.WriteLine("Connected");
            _connector.Disconnected += (sender_, e_) => Console.WriteLine("Disconnected");
            // With no argument the connection string is empty, and false goes in as
            // alwaysKeepConnection.
            _connector.Connect(args_.Length > 0 ? args_[0] : "", false);

            String line;
            // ReadLine returns null at end of input, which ends the loop and so the program.
            while ((line = Console.ReadLine()) != null)
            {
                String[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // Blank lines, and lines made only of spaces, split to no words and are skipped.
                if (words.Length == 0) continue;
                try
                {
                    Execute(words);
                }
                catch (Exception exception)
                {
                    // Missing arguments, unknown extensions or call IDs, and connector errors all
                    // end here. For example "drop" alone throws IndexOutOfRangeException on
                    // words_[1], and only its message is printed.
                    Console.WriteLine(exception.Message);
                }
            }
            return;
        }

        #endregion

        #region Commands

        private static void Execute(String[] words_)
        {
            // The caller name is the fourth word when there is one, else empty, and any further
            // words are ignored. So "call 101 102 Bob Smith" passes "Bob" as the name.
            String name = words_.Length > 3 ? words_[3] : "";
            switch (words_[0])
            {
                case "extensions": Console.WriteLine(_connector.GetExtensions()); break;
                case "open": Open(words_[1]); break;
                // Prints the ID of the call MakeCall returns, which is the ID the call commands
                // below expect as their second word.
                case "call": Console.WriteLine(FindCallManagement(words_[1]).MakeCall(words_[2], name).ID); break;
                case "answer": FindCall(words_[1]).Answer(); break;
                case "drop": FindCall(words_[1]).Drop(); break;
                case "hold": FindCall(words_[1]).Hold(); break;
                case "unhold": FindCall(words_[1]).UnHold(); break;
                case "transfer": FindCall(words_[1]).QuickTransfer(words_[2], name); break;
                case "conference": FindCall(words_[1]).QuickConference(words_[2], name); break;
                case "starttransfer": FindCall(words_[1]).StartTransfer(words_[2], name); break;
                case "finishtransfer": FindCall(words_[1]).FinishTransfer(); break;
                case "startconference": FindCall(words_[1]).StartConference(words_[2], name); break;
                case "finishconference": FindCall(words_[1]).FinishConference(); break;
                case "disconnect": _connector.Disconnect(); break;
                default: Console.WriteLine("Unknown command " + words_[0]); break;
            }
            return;
        }

        /// <summary>
        /// Opens call management for the extension and prints its events and those of its calls.
        /// </summary>
        private static void Open(String extension_)
        {
            // The empty string goes in as password. The routine also keeps this call management
            // and passes the monitor's reports to it.
            BaseCallManagement callManagement = _connector.GetCallManagementRoutine().GetCallManagement(extension_, "");
            callManagement.CallCreated += (sender_, e_) =>
            {
                // CallCreated is raised with the call as sender. The call's change handlers are
                // attached only here, so changes reported before CallCreated are not printed.
                BaseCall call = (BaseCall)sender_;
                Console.WriteLine("CallCreated " + call.ID + " " + call.Extension + " number=" + call.Number + " name=" + call.Name + " dialed=" + call.DialedNumber);
                call.StateChanged += (s_, a_) => Console.WriteLine("StateChanged " + call.ID + " " + call.State);
                call.NumberChanged += (s_, a_) => Console.WriteLine("NumberChanged " + call.ID + " " + call.Number);
                call.NameChanged += (s_, a_) => Console.WriteLine("NameChanged " + call.ID + " " + call.Name);
                call.DialedNumberChanged += (s_, a_) => Console.WriteLine("DialedNumberChanged " + call.ID + " " + call.DialedNumber);
                call.CommandsStateChanged += (s_, a_) => Console.WriteLine("CommandsStateChanged " + call.ID + " " + call.CommandsState);
            };
            callManagement.CallDeleted += (sender_, e_) => Console.WriteLine("CallDeleted " + ((BaseCall)sender_).ID);
            // Opening the same extension twice adds a second entry, and FindCallManagement then
            // returns the first one.
            _callManagements.Add(callManagement);
            return;
        }

        /// <summary>
        /// Extensions are compared as exact strings, so an extension must be written as it was
        /// opened.
        /// </summary>
        private static BaseCallManagement FindCallManagement(String extension_)
        {
            foreach (BaseCallManagement callManagement in _callManagements)
            {
                if (callManagement.Extension == extension_) return callManagement;
            }
            throw new ArgumentException("Extension " + extension_ + " is not open");
        }

        private static BaseCall FindCall(String id_)
        {
            foreach (BaseCallManagement callManagement in _callManagements)
            {
                // Managements are searched in the order they were opened, and the first that holds
                // the ID wins.
                if (callManagement.Calls.ContainsKey(id_)) return callManagement.Calls[id_];
            }
            throw new ArgumentException("No call " + id_);
        }

        #endregion

        #region Internal elements

        private static IAgatInfinityConnector _connector;
        private static readonly List<BaseCallManagement> _callManagements = new List<BaseCallManagement>();

        #endregion
    }
}
