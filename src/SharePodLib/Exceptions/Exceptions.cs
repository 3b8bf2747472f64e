using System;
using Mono.Unix;

namespace SharePodLib.Exceptions {

	/// <summary>
	///  If this exception is thrown, it is a program's fault. It said that method XXX
	/// is really not applicable for a given iPod model. The client at least should 
	/// call Model.Supports...() methods.
	/// </summary>
	public class OperationNotAllowedException : BaseSharePodLibException {

		/// <param name="message">
		/// Exception message, explains details.
		/// </param>
		public OperationNotAllowedException(string message) : base(message){
			// Category is set in the body, after the base constructor has run, so this translated
			// label replaces any value the base assigned.
			Category = Catalog.GetString("OperationNotAllowedException");
		}	
	}
	

	/// <summary>
	///  Unexpected content during binary file parsing. Originates in ITunesDB parsing.
	/// </summary>
	public class ParseException : BaseSharePodLibException {
		
		/// <param name="message">
		/// Exception message, explains details.
		/// </param>
		/// <param name="innerException">
		/// Inner exception, if any
		/// </param>
		public ParseException(string message, Exception innerException) : base(message, innerException){
			// The key is a fixed string, so renaming the class leaves the label unchanged.
			Category = Catalog.GetString("ParseException");
		}	
	}	


	/// <summary>
	/// UnsupportedIPodException
	/// </summary>
	public class UnsupportedIPodException : BaseSharePodLibException {

		/// <param name="message">
		/// Exception message, explains details.
		/// </param>
		public UnsupportedIPodException(string message) : base(message){
			// Unlike the sibling types, the lookup key here is a phrase rather than the class
			// name, so translation catalogs must contain this exact text.
			Category = Catalog.GetString("Unsupported iPod option");
		}	
	}
}
