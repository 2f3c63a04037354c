// Stand-in of the CAD host's API (ZwSoft.ZwCAD.ApplicationServices), written from the plug-in's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;

namespace ZwSoft.ZwCAD.ApplicationServices
{
    public class DocumentCollection : IEnumerable
    {
        private readonly List<Document> documents = new List<Document>();
        private Document active;
        private int untitled;

        public event EventHandler<DocumentCollectionEventArgs> DocumentCreated;

        public event EventHandler<DocumentDestroyedEventArgs> DocumentDestroyed;

        public Document MdiActiveDocument
        {
            get => active;
            set
            {
                active = value;
                HostApplicationServices.WorkingDatabase = value?.Database;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return documents.ToArray().GetEnumerator();
        }

        public Document Open(string fileName, bool forReadOnly)
        {
            var database = new Database(false, true);
            // forReadOnly is ignored here and the drawing is always writable, whereas the host
            // opens it read-only when the flag is true.
            database.ReadDwgFile(fileName, FileShare.ReadWrite, false, "");
            return Created(new Document(database, fileName));
        }

        public Document Add(string templateFileName)
        {
            Database database;
            if (!string.IsNullOrEmpty(templateFileName) && File.Exists(Application.Local(templateFileName)))
            {
                database = new Database(false, true);
                database.ReadDwgFile(templateFileName, FileShare.ReadWrite, false, "");
            }
            else
            {
                database = new Database(true, true);
            }
            untitled++;
            return Created(new Document(database, "Drawing" + untitled + ".dwg"));
        }

        public Document GetDocument(Database database)
        {
            return documents.Find(d => d.Database == database);
        }

        private Document Created(Document document)
        {
            documents.Add(document);
            MdiActiveDocument = document;
            DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs(document));
            return document;
        }

        internal void Close(Document document)
        {
            if (!documents.Remove(document))
            {
                return;
            }
            if (active == document)
            {
                MdiActiveDocument = documents.Count > 0 ? documents[documents.Count - 1] : null;
            }
            DocumentDestroyed?.Invoke(this, new DocumentDestroyedEventArgs(document.Name));
        }
    }

    public class Document : IDisposable
    {
        // Strings sent with SendStringToExecute, waiting for the host's command loop.
        internal static readonly Queue<string> Pending = new Queue<string>();

        internal Document(Database database, string name)
        {
            Database = database;
            Name = name;
            Editor = new Editor(this);
        }

        public event EventHandler LispEnded;

        public event EventHandler LispCancelled;

        public event EventHandler<CommandEventArgs> CommandCancelled;

        public Editor Editor { get; }

        public Database Database { get; }

        public string Name { get; private set; }

        public DocumentLock LockDocument()
        {
            // This lock does nothing, whereas a real document lock blocks other access to the
            // drawing until it is disposed.
            return new DocumentLock();
        }

        public void CloseAndDiscard()
        {
            Application.DocumentManager.Close(this);
        }

        public void CloseAndSave(string fileName)
        {
            Database.SaveAs(fileName, DwgVersion.AC1024);
            Name = fileName;
            Application.DocumentManager.Close(this);
        }

        public void Dispose()
        {
        }

        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            // The string is only queued here, whatever activate, wrapUpInactiveDoc and echoCommand
            // say, whereas the host honours those flags.
            Pending.Enqueue(command);
        }

        internal void OnLispEnded()
        {
            LispEnded?.Invoke(this, EventArgs.Empty);
        }

        internal void OnLispCancelled()
        {
            LispCancelled?.Invoke(this, EventArgs.Empty);
        }

        internal void OnCommandCancelled(string commandName)
        {
            CommandCancelled?.Invoke(this, new CommandEventArgs(commandName));
        }
    }

    public sealed class DocumentLock : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class DocumentCollectionEventArgs : EventArgs
    {
        internal DocumentCollectionEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    public class DocumentDestroyedEventArgs : EventArgs
    {
        internal DocumentDestroyedEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }
    }

    public class CommandEventArgs : EventArgs
    {
        internal CommandEventArgs(string globalCommandName)
        {
            GlobalCommandName = globalCommandName;
        }

        public string GlobalCommandName { get; }
    }
}
