using System;

using lib.utils;

namespace lib.inGameStore
{
    // Used solely to store retrieved product information.
    public class ProductClass
    {
		/// <summary>
		/// Fetch from last server storeProductXXX, to be returned to client.
		/// </summary>
		private Int32						_index;

        /// <summary>
        /// Fetch from store.
        /// </summary>
		private String						_identifier;

        /// <summary>
        /// Fetch from store.
        /// </summary>
		private String						_name;										

        /// <summary>
        /// Fetch from store.
        /// </summary>
		private String 						_rawPrice;

        /// <summary>
        /// Fetch from store.
        /// </summary>
		private String						_localizedPrice;

		private String						_action;									
		
		//detail
		private String                      _description;							
		
		/// <summary>
		/// Every argument is stored as given, with no checks; empty or null values pass straight
		/// through.
		/// </summary>
		public ProductClass(Int32 inIndex, String inIdentifier, String inName, String inRawPrice, String inLocalizedPrice, String inAction)		
		{
			_index = inIndex;
			_identifier = inIdentifier;
			_name = inName;
            _rawPrice = inRawPrice;
			_localizedPrice = inLocalizedPrice;
			_action = inAction;
            // Description is not a constructor argument, so it stays null until it is set through
            // the Description property.
            _description = null;
		}
		
		public int Index {
			get {return _index;}
			set {_index = value;}
		}

        public String Identifier {
			get {return _identifier;}
			set {_identifier = value;}
		}

		public String Name {
			get {return _name;}
			set {_name = value;}            
		}
		
		public String RawPrice {
			get {return _rawPrice;}
			set {_rawPrice = value;}
		}
		
		public String LocalizedPrice {
			get {return _localizedPrice;}
			set {_localizedPrice = value;}
		}
		
		public String Action {
			get {return _action;}
			set {_action = value;}
		}	
		
		public String Description {
			get {return _description;}
			set {_description = value;}
		}
		
		public override string ToString()
		{
			// Description is not included here, so two products that differ only in description
			// print the same.
			return "[_index=" + _index + " _identifier=" + _identifier + " _name=" + _name + " _rawPrice=" + _rawPrice +	" _localizedPrice=" + _localizedPrice + " _action=" + _action + "]";
		}

	} // class ProductClass
} // namespace lib.inGameStore
