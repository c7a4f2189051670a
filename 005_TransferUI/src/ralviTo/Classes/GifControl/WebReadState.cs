/*
 * Bundles the web request, read stream, buffer and memory stream that one web read shares.
 */
using System.IO;
using System.Net;

namespace ralviTo.Classes.GifControl {
	public class WebReadState {
        public WebRequest webRequest;
		public MemoryStream memoryStream;
		public Stream readStream;
		public byte[] buffer;
	}
}
