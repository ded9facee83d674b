// Stand-in for AutoCAD's document manager: the open drawings and the current one. Partial.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public class DocumentCollectionEventArgs : EventArgs
    {
    }

    public partial class DocumentCollection
    {
        private readonly List<Document> documents = new List<Document>();
        private Document active;

        public event DocumentCollectionEventHandler DocumentBecameCurrent;

        /// <summary>Setting it activates the drawing and raises DocumentBecameCurrent.</summary>
        public Document MdiActiveDocument
        {
            get { return active; }
            set
            {
                active = value;
                DocumentBecameCurrent?.Invoke(this, new DocumentCollectionEventArgs());
            }
        }

        /// <summary>Opens a new drawing of the given name and makes it current.</summary>
        public Document Add(string name)
        {
            Document document = new Document(name);
            documents.Add(document);
            MdiActiveDocument = document;
            return document;
        }
    }
}
