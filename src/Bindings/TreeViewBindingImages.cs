/*
 * Maps tree-node kind identifiers to icon file names, and also marks which kinds are expandable
 * and which are selectable, all held in four static Hashtables shared across the application
 * domain. The static constructor fills every table once, before any member is first used, and the
 * read-only properties only hand out those tables. A lookup in ImageMap gives null for a kind that
 * has no entry.
 */
using System;
using System.Collections;

namespace CrystalDecisions.Enterprise.WebControls.Bindings
{
	/// <summary>
	/// Mappings between kind (represented by an identifier) and the tree view icon file.  A default icon is provided.
	/// </summary>
	public class TreeViewBindingImages
	{
		// Default image
		public const string IMG_UNKNOWN = "object.gif";

		// Top nodes
		public const string IMG_HOME = "home.gif";
		/// <summary>
		/// Has the same file name as IMG_FOLDER, so top-level nodes and folder kinds show the same
		/// icon.
		/// </summary>
		public const string IMG_TOP_LEVEL_NODE = "folder.gif";

		/// <summary>
		/// Public rather than private, and the constructor maps both CrystalEnterprise.Category and
		/// CrystalEnterprise.PersonalCategory to it.
		/// </summary>
		public const string IMG_CATEGORIES = "categories.gif";

		// Object types
		private const string IMG_FOLDER = "folder.gif";
		private const string IMG_FAV_FOLDER = "favfolder.gif";
		private const string IMG_INBOX = "inbox.gif";
		private const string IMG_OBJECT_PACKAGE = "package.gif";
		private const string IMG_REPORT = "report.gif";

		private const string IMG_WORD = "word.gif";
		private const string IMG_EXCEL = "excel.gif";
		private const string IMG_POWERPOINT = "ppt.gif";
		private const string IMG_TEXT = "text.gif";
		private const string IMG_PDF = "pdf.gif";

		private const string IMG_HYPERLINK = "hyperlink.gif";
		private const string IMG_PROGRAM = "program.gif";
		private const string IMG_REPORT_ANALYSIS = "report_analysis.gif";		
		private const string IMG_MYINFOVIEW = "myinfoview.gif";
        private const string IMG_DESKTOP_INTELLIGENCE = "FullClient.gif";
		private const string IMG_FOLDER_OPEN = "folder_open.gif";

		// Private members
		private static Hashtable s_ImageMap;
		private static Hashtable s_SelectedImageMap;
		private static Hashtable s_ExpandableSet;
		private static Hashtable s_SelectableSet;

		/// <summary>
		/// Returns the shared table itself, not a copy, so a change made by any caller is seen by
		/// every later lookup in the application domain.
		/// </summary>
		public static Hashtable ImageMap
		{
			get
			{
				return s_ImageMap;
			}
		}

		public static Hashtable SelectedImageMap
		{
			get
			{
				return s_SelectedImageMap;
			}
		}
		public static Hashtable ExpandableSet
		{
			get
			{
				return s_ExpandableSet;
			}
		}
		public static Hashtable SelectableSet
		{
			get
			{
				return s_SelectableSet;
			}
		}
		
		/// <summary>
		/// Hashtable.Add throws on a repeated key, so adding the same identifier twice to any table
		/// here would make the whole type fail to initialise.
		/// </summary>
		static TreeViewBindingImages()
		{
			// Static initialization is called once per application lifetime
			s_ImageMap = new Hashtable();
			s_ImageMap.Add("CrystalEnterprise.Folder", IMG_FOLDER);
			s_ImageMap.Add("CrystalEnterprise.FavoritesFolder", IMG_FAV_FOLDER);
			s_ImageMap.Add("CrystalEnterprise.Inbox", IMG_INBOX);
			s_ImageMap.Add("CrystalEnterprise.ObjectPackage", IMG_OBJECT_PACKAGE);
			s_ImageMap.Add("CrystalEnterprise.Report", IMG_REPORT);
			s_ImageMap.Add("CrystalEnterprise.Word", IMG_WORD);
			s_ImageMap.Add("CrystalEnterprise.Excel", IMG_EXCEL);
			s_ImageMap.Add("CrystalEnterprise.Powerpoint", IMG_POWERPOINT);
			s_ImageMap.Add("CrystalEnterprise.Txt", IMG_TEXT);
			s_ImageMap.Add("CrystalEnterprise.Pdf", IMG_PDF);
			s_ImageMap.Add("CrystalEnterprise.Hyperlink", IMG_HYPERLINK);
			s_ImageMap.Add("CrystalEnterprise.Program", IMG_PROGRAM);
			s_ImageMap.Add("CrystalEnterprise.Analysis", IMG_REPORT_ANALYSIS);
			s_ImageMap.Add("CrystalEnterprise.MyInfoView", IMG_MYINFOVIEW);
			s_ImageMap.Add("CrystalEnterprise.Category", IMG_CATEGORIES);
			s_ImageMap.Add("CrystalEnterprise.PersonalCategory", IMG_CATEGORIES);
			s_ImageMap.Add("CrystalEnterprise.FullClient", IMG_DESKTOP_INTELLIGENCE);
			
			// Created empty, so every lookup in it gives null.
			s_SelectedImageMap = new Hashtable();

			// Only key membership matters in this table and the selectable one: each value is
			// null, so ContainsKey, not the indexer, tells members from non-members.
			s_ExpandableSet = new Hashtable();
			s_ExpandableSet.Add("CrystalEnterprise.Folder", null);
			s_ExpandableSet.Add("CrystalEnterprise.FavoritesFolder", null);
			s_ExpandableSet.Add("CrystalEnterprise.Inbox", null);
			s_ExpandableSet.Add("CrystalEnterprise.Category", null);
			s_ExpandableSet.Add("CrystalEnterprise.PersonalCategory", null);

			// Holds the same five kinds as the expandable set, but the two tables are filled
			// separately and can be changed independently.
			s_SelectableSet = new Hashtable();
			s_SelectableSet.Add("CrystalEnterprise.Folder", null);
			s_SelectableSet.Add("CrystalEnterprise.FavoritesFolder", null);
			s_SelectableSet.Add("CrystalEnterprise.Inbox", null);
			s_SelectableSet.Add("CrystalEnterprise.Category", null);
			s_SelectableSet.Add("CrystalEnterprise.PersonalCategory", null);
		}
	}
}
