/*
 * Carries the id of a missing translation together with a text and a ResourceManager, each read
 * through a getter method; ToString gives the id alone, so the event data prints as its id.
 */
using System;
using System.Resources;


namespace com.zalrenex.resource {

    public class TranslationMissingEventArgs : EventArgs
	{
		private string _id;
		private string _text;
		private ResourceManager _resource;

        public TranslationMissingEventArgs(string id, string text, ResourceManager resource)
        {
            _id = id;
            _text = text;
            _resource = resource;
        }




        public string getId()
        {
            return _id;
        }

        public string getText()
        {
            return _text;
        }

        public ResourceManager getResource()
        {
            return _resource;
        }

        public override string ToString()
        {
            return _id;
        }
	}
}
