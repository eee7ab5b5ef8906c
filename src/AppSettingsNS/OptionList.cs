/*
 * Shows the settings read from a file as a scrolling, touch-driven list of rows, edits them in
 * memory and writes them back. The constructor loads the file twice: settings is the copy that
 * gets edited, and orig_settings stays as the baseline that SaveToFile compares against, index by
 * index. MakeAll builds one Settingitem per setting. Nothing is drawn until Reset has filled
 * shown_items with the rows under expanded fold separators. OnPaint draws those rows into a back
 * buffer, shifted by Y_Offset. The mouse handlers tell a drag, which scrolls, from a tap, which
 * calls the tapped row's Select.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Windows.Forms;
using TransparentObjects;
using Languages;

namespace AppSettingsNS
{
	public class OptionList : System.Windows.Forms.UserControl, TransparentObjects.IControlBackground
	{
		/// <summary>
		/// One row of the list, tied to one setting. Its constructor reads the option band to find
		/// the allowed values and the Hidden and SetOnly flags, and can register the setting with
		/// the parent's change_actions and setBackTofalse lists.
		/// </summary>
		class Settingitem : IDisposable
		{
			/// <summary>
			/// Linear scan that returns true as soon as c occurs in sourcestring and false for an
			/// empty string.
			/// </summary>
			public bool Contains(string sourcestring, char c) { 
				foreach (char elem in sourcestring) { 
				    if (elem == c) 
					return true; 
				} 
				    return false; 
			} 
			
			
			private string text_;
			/// <summary>
			/// options_ holds the stored values and optionstexts_ the display texts, in parallel:
			/// every branch adds to both together, so equal indexes always refer to the same
			/// option.
			/// </summary>
			private List<string> options_;
			private List<string> optionstexts_;
			private OptionList m_parent;
			public Rectangle m_bounds;
			public AppSettings.Setting m_setting;
			
			private bool m_selected;
			/// <summary>
			/// Set by the "Hidden" option. Reset gives such a row bounds but never adds it to
			/// shown_items, unless the row is a FoldedSeparator.
			/// </summary>
			public bool m_hidden;
			/// <summary>
			/// Set by "SetOnly": Select can only move the value to "True", and SaveToFile writes it
			/// back as "False".
			/// </summary>
			private bool m_setonly;
			private T_ContextMenuNS.T_ContextMenu menu;

            
			
			public Settingitem(OptionList parent, Rectangle bounds, AppSettings.Setting setting, string text)
			{
				m_parent = parent;
				m_bounds = bounds;
				m_setting = setting;
                menu = new T_ContextMenuNS.T_ContextMenu();
                
                text_ = text;
                options_ = new List<string>();
                optionstexts_ = new List<string>();
				if(setting.RestOfLine.Length > 0)
				{
					// The first character of RestOfLine is dropped and the rest is split into
					// entries at ';'.
					string optionband =setting.RestOfLine.Substring(1);
					List<string> opstrings = AppSettings.parseElementsFromString(optionband ,';');
					foreach(string s in opstrings)
					{
						// An entry with '(' has the form key(values). For
						// "ScanFiles(skins,*.xml)", key is the text before the first '('
						// ("ScanFiles") and options is the text between the first '(' and the
						// first ')' ("skins,*.xml").
						if(Contains(s, '('))
						{
							int b = 0;
							int e = s.IndexOf("(");
						    
							string key = s.Substring(b, e-b);
							b = e+1;
							e =s.IndexOf(")");
							string options =s.Substring(b, e-b);
							List<string> values = AppSettings.parseElementsFromString(options, ',');
							{
								if(key == "StringList")
								{
									// StringList replaces the value list outright. Each display
									// text comes from the language table, and a missing key makes
									// the SortedList indexer throw, so the raw value is used
									// instead.
									options_ = values;
									foreach(string st in options_)
									{
										try
										{
											optionstexts_.Add(m_parent.currentLanguage[st]);
										}
										catch
										{
											optionstexts_.Add(st);
										}
									}
								}
								if(key=="Actions")
								{
									// Only the first row with a given setting key registers its
									// action list; later duplicates are ignored.
									if(!m_parent.change_actions.ContainsKey(m_setting.Key))
									{
										m_parent.change_actions.Add(m_setting.Key, values);
									}
								}
								else if(key=="ScanFolderNames")
								{
									// elements[0] is a folder relative to the executable's
									// directory. Any further elements are fixed options that go
									// before the scanned subfolder names.
									List<string> elements = AppSettings.parseElementsFromString(options, ',');
									if (elements.Count>1) {
									    for (int z=1;z<elements.Count;z++) {
									        options_.Add(elements[z]);
									        try {
									            optionstexts_.Add(m_parent.currentLanguage[elements[z]]);
									        }
									        catch {
									            optionstexts_.Add(elements[z]);
									        }
									    }				
						                    		}															  
									DirectoryInfo dir = new DirectoryInfo(@m_parent.execPath_ + elements[0]);
									DirectoryInfo[] folders = dir.GetDirectories();
									// Folder names are added untranslated, with the name used both
									// as value and as display text.
									foreach(DirectoryInfo folder in folders)
									{
										string str = folder.Name;
										options_.Add(str);
										optionstexts_.Add(str);
									}
								}
								else if(key=="ScanFiles")
								{
									// elements[0] is the folder, elements[1] the file search
									// pattern, and elements from index 2 on are fixed options
									// listed before the matching file names.
									List<string> elements = AppSettings.parseElementsFromString(options, ',');
									if (elements.Count>2) {
									    for (int z=2;z<elements.Count;z++) {
									        options_.Add(elements[z]);
									        try {
									            optionstexts_.Add(m_parent.currentLanguage[elements[z]]);
									        }
									        catch {
									            optionstexts_.Add(elements[z]);
									        }
									    }
									}																				
									DirectoryInfo dir = new DirectoryInfo(@m_parent.execPath_ + elements[0]);
									FileInfo[] files = dir.GetFiles(elements[1]);
									foreach(FileInfo file in files)
									{
										string str = file.Name;
										options_.Add(str);
										optionstexts_.Add(str);
									}
								}
							}
						}
						else if(s == "SetOnly")
						{
							m_setonly = true;
							if(!m_parent.setBackTofalse.Contains(m_setting))
							{
								m_parent.setBackTofalse.Add(m_setting);
							}
						}
						else if(s == "Hidden")
						{
							m_hidden = true;
						}
					}
				}
			}

			public void Dispose()
            {
				m_parent=null;
				m_setting=null;
                menu.Dispose();
            }
			
			/// <summary>
			/// Acts on a tapped row according to its setting type. Values are strings, and a Bool
			/// that holds anything other than "False" is toggled to "False".
			/// </summary>
			public void Select()
			{
				if(m_setting.Type=="Bool")
				{
					if(!m_setonly)
					{
					if(m_setting.Value == "False")
					{
						m_setting.Value = "True";
					} else {					
						m_setting.Value = "False";
					}
					} else {
					if(m_setting.Value == "False")
					{
						m_setting.Value = "True";
					}
					}
				}
				// "+" and "-" are folded and unfolded. Reset is called so the rows under this
				// separator are shown or hidden at once, because Reset lists them only while the
				// value is "-".
				if(m_setting.Type=="FoldedSeparator")
				{
					if(m_setting.Value == "+")
					{
						m_setting.Value = "-";
					} else {
						m_setting.Value = "+";
					}
					m_parent.Reset();
				}
				else if(m_setting.Type == "action")
				{
					if(m_setting.Value == "False")
					{
						m_setting.Value = "True";
					}
				}
				else if(m_setting.Type == "String")
				{
				    // Rebuilds the popup menu from the display texts on every tap. The entry whose
				    // text equals the stored value gets the check mark.
				    menu.MenuItems.Clear();
				    foreach(string s in optionstexts_) {
				        T_ContextMenuNS.T_MenuItem item = new T_ContextMenuNS.T_MenuItem();
				        item.Text = s;

				        if(m_setting.Value==item.Text)
				        {
				        	item.Checked = true;
				        }
				        item.Click += new EventHandler(ContextMenuClick);
				        menu.MenuItems.Add(item);
				    }
				    menu.Visible=true;
				    menu.SelectionColor = m_parent.SelectedColor;
				    menu.BorderColor = m_parent.LineColor;
				    // Shown relative to the parent control, at the row's on-screen Y, which is its
				    // list Y minus the scroll offset plus the list's own place in the parent.
				    menu.Show(m_parent.Parent, new Point(m_parent.Left + m_bounds.Width/2,m_parent.Top + m_bounds.Y - m_parent.Y_Offset));
				}
				m_parent.Invalidate();
			}
			/// <summary>
			/// Turns the clicked menu entry back into a stored value through the parallel lists. If
			/// two options share a display text, IndexOf finds the first one, so that option's
			/// value is stored.
			/// </summary>
			public void ContextMenuClick(Object sender, EventArgs e)
			{
			    foreach(MenuItem item in this.menu.MenuItems) {
			        if(sender.Equals(item)) {
			            m_setting.Value = options_[optionstexts_.IndexOf(item.Text)];
			            break;
			        }
			    }
			}
			
			/// <summary>
			/// Draws the row into the back buffer. Subtracting Y_offset turns list coordinates into
			/// control coordinates: a row at list Y 200 with offset 120 is drawn at 80.
			/// </summary>
			public virtual void Render(Graphics g, int Y_offset)
			{
				if(m_selected)
				{
					using(Brush b = new SolidBrush(m_parent.SelectedColor))
					{
						g.FillRectangle(b, new Rectangle(m_bounds.X + m_bounds.Width/24,
						                                 m_bounds.Y - Y_offset, 
						                                 m_bounds.Width - m_bounds.Width/12,
						                                 m_bounds.Height));
					}
				}
				using(Brush b =new SolidBrush(m_parent.ForeColor))
				{
					// Separator rows draw a slice of the parent's darker background behind a bold
					// title 4 points larger than the list font.
					if(m_setting.Type=="separator")
					{
						g.DrawImage(m_parent.DarkerBackgroundImage, m_bounds.X, m_bounds.Y - Y_offset, new Rectangle(m_bounds.X, m_bounds.Y - Y_offset, m_bounds.Width, m_bounds.Height), GraphicsUnit.Pixel);
						
						using(Font bold = new Font(m_parent.Font.Name, m_parent.Font.Size + 4, FontStyle.Bold))
						{
							g.DrawString(text_,
							             bold,
							             b,
							             new Rectangle(m_bounds.X + m_bounds.Width/24,
							                           m_bounds.Y - Y_offset,
							                           m_bounds.Width,
							                           m_bounds.Height),
							             m_parent.m_stringFormat);
						}
					}
					else if(m_setting.Type=="FoldedSeparator")
					{
                        if (m_parent.DarkerBackgroundImage!=null) {
						    g.DrawImage(m_parent.DarkerBackgroundImage, m_bounds.X, m_bounds.Y - Y_offset, new Rectangle(m_bounds.X, m_bounds.Y - Y_offset, m_bounds.Width, m_bounds.Height), GraphicsUnit.Pixel);
                        }
						
						StringFormat stringFormat2 = new StringFormat();
 						stringFormat2.Alignment = StringAlignment.Center;
  						stringFormat2.LineAlignment = StringAlignment.Center;
						
						using(Font bold = new Font(m_parent.Font.Name, m_parent.Font.Size + 4, FontStyle.Bold))
						{
							// The "+" or "-" value is drawn centred in a cell 1/12 of the row
							// width wide, and the title starts at 3/24 of the width.
							g.DrawString(m_setting.Value,
							             bold,
							             b,
							             new Rectangle(m_bounds.X + m_bounds.Width/24,
							                           m_bounds.Y - Y_offset,
							                           m_bounds.Width/12,
							                           m_bounds.Height), stringFormat2);
							g.DrawString(text_,
							             bold,
							             b,
							             new Rectangle(m_bounds.X + 3*(m_bounds.Width/24),
							                           m_bounds.Y - Y_offset,
							                           m_bounds.Width,
							                           m_bounds.Height),
							             m_parent.m_stringFormat);
						}
					}
					else
					{
						SizeF size = g.MeasureString(text_, m_parent.Font);
						// Text wider than three quarters of the row is split over two half-height
						// lines. With a row width of 240 the limit is 180 pixels.
						if(size.Width > m_bounds.Width - m_bounds.Width/4)
						{
							// With no space to break at, the whole text stays on the first line and
							// the second line is empty.
							int i = text_.Length - 1;

							string tempStr  = text_;
							// Drops trailing words until the first part fits or no space is left in
							// it. The second line then draws the text from i+1 onward.
							while(g.MeasureString(tempStr, m_parent.Font).Width > m_bounds.Width - m_bounds.Width/4 && tempStr.LastIndexOf(' ') >= 0)
							{
								i = tempStr.LastIndexOf(' ');
								tempStr = tempStr.Substring(0,i);
							}
							g.DrawString(tempStr,
							             m_parent.Font,
							             b,
							             new Rectangle(m_bounds.X + m_bounds.Width/14,
							                           m_bounds.Y - Y_offset,
							                           m_bounds.Width,
							                           m_bounds.Height/2),
							             m_parent.m_stringFormat);

							g.DrawString(text_.Substring(i+1),
							             m_parent.Font,
							             b,
							             new Rectangle(m_bounds.X + m_bounds.Width/14,
							                           m_bounds.Y - Y_offset + m_bounds.Height/2,
							                           m_bounds.Width,
							                           m_bounds.Height/2));
						}
						else
						{
							g.DrawString(text_,
							             m_parent.Font,
							             b,
							             new Rectangle(m_bounds.X + m_bounds.Width/14,
							                           m_bounds.Y - Y_offset,
							                           m_bounds.Width,
							                           m_bounds.Height),
							             m_parent.m_stringFormat);
						}
					}
					
					Pen p = new Pen(m_parent.LineColor);
					try
					{
						// Checkbox-style rows draw a square box and, unless the value is "False",
						// the tick image. Pure black pixels in the image are left out by the color
						// key set in attrib.
						if(m_setting.Type=="Bool" || m_setting.Type == "action")
						{
							g.DrawRectangle(p, new Rectangle(m_bounds.Width - m_bounds.Width/8,
							                                 m_bounds.Y - Y_offset + m_bounds.Height/4,
							                                 m_bounds.Height/2, m_bounds.Height/2));
							if(m_setting.Value!="False")
							{
								g.DrawImage(m_parent.truepng,
								            new Rectangle(m_bounds.Width - m_bounds.Width/8,
								                          m_bounds.Y - Y_offset + m_bounds.Height/6,
								                          m_parent.truepng.Width,
								                          m_parent.truepng.Height),
								            0,
								            0,
								            m_parent.truepng.Width,
								            m_parent.truepng.Height,
								            GraphicsUnit.Pixel,
								            m_parent.attrib);
							}
						}
						else if(m_setting.Type == "integer")
						{
							using(Font bold = new Font(m_parent.Font.Name, 12, FontStyle.Bold))
							{
								g.DrawString(m_setting.Value,
							             bold,
							             b,
							             new Rectangle(m_bounds.Width - m_bounds.Width/10,
							                           m_bounds.Y - Y_offset,
							                           m_bounds.Height,
							                           m_bounds.Height),
							             m_parent.m_stringFormat);
							}
						}
						else if(m_setting.Type == "String" || m_setting.Type=="optionStrings" || m_setting.Type=="foldername")
						{
							// Triangle pointing right, marking rows that pick from a list. For a
							// width of 240 the tip is at x 230 and the base at x 220.
							Point[] points = new Point[3];
							points[0] = new Point(m_bounds.Width - m_bounds.Width/24, m_bounds.Y + m_bounds.Height/2 - Y_offset);
							points[1] = new Point(m_bounds.Width - m_bounds.Width/12, m_bounds.Y + m_bounds.Height/4 - Y_offset);
							points[2] = new Point(m_bounds.Width - m_bounds.Width/12, m_bounds.Y + 3*m_bounds.Height/4 - Y_offset);
							
							g.FillPolygon(b, points);
						}
                        // Divider along the top edge of each row, inset by 1/24 of the width on
                        // both sides.
                        g.DrawLine(p, m_bounds.Width / 24, m_bounds.Y - Y_offset, m_bounds.Width - m_bounds.Width / 24, m_bounds.Y - Y_offset);
					}
					finally
					{
						p.Dispose();
					}
				}
			}
			
			public Point Location
			{
				get
				{
					return new Point(m_bounds.X, m_bounds.Y);
				}
			}
		}
		
		public Color LineColor = Color.Gray;
		/// <summary>
		/// MakeAll replaces this with 2.5 times the measured text height.
		/// </summary>
		public int SettingItemHeight = 40;

		public Color SelectedColor = Color.Cornsilk;
		
		/// <summary>
		/// SetOnly settings, forced back to "False" on each save.
		/// </summary>
		private List<AppSettings.Setting> setBackTofalse;
		/// <summary>
		/// Setting key to the action strings that SaveToFile returns when that setting changed.
		/// </summary>
		private SortedList<string, List<string> > change_actions;
		/// <summary>
		/// Setting keys and option values mapped to display text in the chosen language.
		/// </summary>
		private SortedList<string, string> currentLanguage;
		
        Control m_parent;
		string execPath_;
		AppSettings settings;
		AppSettings orig_settings;
		
		ImageAttributes attrib = new ImageAttributes();
		
		/// <summary>
		/// Vertical scroll position in pixels. It is kept between 0 and the total height of the
		/// shown rows minus the control height.
		/// </summary>
		int Y_Offset;
		Bitmap truepng;

		public OptionList(System.Windows.Forms.Control parent, string relativeFileName)
		{
		    // GetDirectoryName gives the path without a trailing separator, so relativeFileName
		    // and the other appended paths must start with a backslash.
		    execPath_ = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			// Two separate reads give two setting lists in the same order, which SaveToFile pairs
			// by index.
			orig_settings = new AppSettings();
			orig_settings.ReadFromFile(execPath_ + relativeFileName);
			settings = new AppSettings();
			settings.ReadFromFile(execPath_ + relativeFileName);
			
            currentLanguage = new SortedList<string, string>();
            change_actions = new SortedList<string, List<string> >();
            setBackTofalse = new List<AppSettings.Setting>();
            items = new List<Settingitem>();
            shown_items = new List<Settingitem>();
            // The language file is named by the "Language" setting of the file just read.
            currentLanguage = Language.ReadFromFile(execPath_ + "\\languages\\" + settings.GetString("Language"));
			m_parent = parent;
			Font = parent.Font;
			ForeColor = parent.ForeColor;
            BackColor = parent.BackColor;
            m_stringFormat.LineAlignment = StringAlignment.Center;
			attrib.SetColorKey(Color.Black, Color.Black);

		    // A screen exactly 480 pixels wide gets the VGA-sized tick image.
		    if (Screen.PrimaryScreen.Bounds.Width==480) { truepng = new Bitmap((execPath_ + "\\gfx\\TrueVGA.png").Replace('\\', '/')); }
            else { truepng = new Bitmap((execPath_ + "\\gfx\\True.png").Replace('\\', '/')); }
            
            Y_Offset = 0;
			
			CreateBackBuffer();
		}
        public Image BackgroundImage
        {
            get
            {
                // These three properties forward to the parent control, so the parent must
                // implement IControlBackground.
                IControlBackground background = m_parent as IControlBackground;
                return background.BackgroundImage;
            }
        }
        public Image DarkerBackgroundImage
        {
            get
            {
                IControlBackground background = m_parent as IControlBackground;
                return background.DarkerBackgroundImage;
            }
        }
        public Image BrighterBackgroundImage
        {
            get
            {
                IControlBackground background = m_parent as IControlBackground;
                return background.BrighterBackgroundImage;
            }
        }
		private Bitmap m_backBufferBitmap;
		private Graphics m_backBuffer;
		private StringFormat m_stringFormat = new StringFormat();
		
		protected override void Dispose(bool disposing) {
			
			m_backBuffer.Dispose();
			m_backBufferBitmap.Dispose();
			m_backBuffer=null;
			m_backBufferBitmap=null;
			foreach(Settingitem item in items) item.Dispose();
			settings.Dispose();
			settings = null;
			orig_settings.Dispose();
			truepng.Dispose();
			truepng=null;
		    attrib.ClearColorKey();
		    attrib=null;
			m_parent=null;
			base.Dispose(disposing);
		}
		/// <summary>
		/// Collects, without duplicates, the actions of every setting whose value differs from the
		/// baseline. If two changed settings both list action A, A is returned once. SetOnly
		/// settings are then reset to "False" before the file is written.
		/// </summary>
		public List<string> SaveToFile(string relativeFileName, bool append)
		{
			List<string> args = new List<string>();
			for(int i =0;i<settings.settings_.Count;i++)
			{
				if(settings.settings_[i].Value != orig_settings.settings_[i].Value)
				{
					if(change_actions.ContainsKey(settings.settings_[i].Key))
					{
						foreach(string s in change_actions[settings.settings_[i].Key])
						{
							if(args.Contains(s)==false)
							{
								args.Add(s);
							}
						}
					}
				}
			}
			foreach(AppSettings.Setting s in setBackTofalse)
			{
				s.Value = "False";
			}
			settings.WriteToFileWithoutUpdate(execPath_ + relativeFileName, append);
			
			return args;
		}
		
		List<Settingitem> items;
		List<Settingitem> shown_items;
		/// <summary>
		/// Throws away the old rows and builds one per setting, laid out in file order. A setting
		/// key with no entry in the language table makes the indexer throw. Reset must follow
		/// before anything is drawn.
		/// </summary>
		public void MakeAll()
		{
			foreach(Settingitem item in items) item.Dispose();
			items.Clear(); 
			shown_items.Clear();
			int off = 0;
			
			using(Bitmap measureBitmap = new Bitmap(Parent.Width, Parent.Height))
			using(Graphics g = Graphics.FromImage(measureBitmap)) {
			  var sample = g.MeasureString("Hah", m_parent.Font);
			  // With a measured text height of 16 pixels, each row becomes 40 pixels tall.
			  SettingItemHeight = (int)(sample.Height * 2.5);
			}
		       
			foreach(AppSettings.Setting v in settings.settings_)
			{
			    Rectangle settingRect = new Rectangle(0, off * SettingItemHeight, Width, SettingItemHeight);
				Settingitem item = new Settingitem(this, settingRect, v, currentLanguage[v.Key]);
				items.Add(item);
				off++;
			}
		}
		
		/// <summary>
		/// Lays out the visible rows again, one after another. Rows before the first
		/// FoldedSeparator are never shown. Rows after a separator are shown only while its value
		/// is "-".
		/// </summary>
		public void Reset()
		{
			shown_items.Clear();
			int row = 0;
			AppSettings.Setting folder =null;
			
			foreach(Settingitem item in items) 
	        {
				if(item.m_setting.Type=="FoldedSeparator")
				{
					folder = item.m_setting;
					Rectangle settingRect = new Rectangle(0, row * SettingItemHeight, Width, SettingItemHeight);
					item.m_bounds = settingRect;
					shown_items.Add(item);
					row++;
				} 
				else if(folder!=null)
				{
					if(folder.Value=="-")
					{
						
						Rectangle settingRect = new Rectangle(0, row * SettingItemHeight, Width, SettingItemHeight);
						item.m_bounds = settingRect;
		            	if(item.m_hidden==false)
		            	{
		                	shown_items.Add(item);
		                	row++;
		             	}
					}
				}
		    }
			// Clamps the scroll offset: zero when the shown rows fit, otherwise so the view does
			// not run past the last shown row.
			if(Height > shown_items.Count*SettingItemHeight)
			{
				Y_Offset = 0;
			}
			else if(Y_Offset + Height > shown_items.Count*SettingItemHeight)
			{
				// Example: Height 200, 10 rows of 40 and an offset of 300: since 300 + 200 > 400,
				// the offset becomes 200.
				Y_Offset = shown_items.Count*SettingItemHeight - Height;
			}
		}
		private void CleanupBackBuffer()
		{
			if(m_backBufferBitmap != null)
			{
				m_backBufferBitmap.Dispose();
				m_backBufferBitmap = null;

				m_backBuffer.Dispose();
				m_backBuffer = null;
			}
		}

		/// <summary>
		/// Recreated on each paint, so the buffer always matches the control's current size.
		/// </summary>
		private void CreateBackBuffer()
		{
			CleanupBackBuffer();

			m_backBufferBitmap = new Bitmap(Width, Height);
			m_backBuffer = Graphics.FromImage(m_backBufferBitmap);
		}
		/// <summary>
		/// Left empty so no default background is erased; OnPaint covers the whole control from the
		/// back buffer.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			
		}
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
		}

		public override void Refresh()
		{
			base.Refresh();
		}
		
		protected override void OnPaint(PaintEventArgs e)
		{
			CreateBackBuffer(); 
			if(m_backBuffer!=null)
			{
				IControlBackground background = m_parent as IControlBackground;
				if(background.BackgroundImage !=null)
				{
					// Copies the part of the parent's background that lies under this control, so
					// the list appears to sit on it.
					m_backBuffer.DrawImage(background.BackgroundImage, new Rectangle(0, 0, Width, Height), new Rectangle(Location.X, Location.Y, Width, Height), GraphicsUnit.Pixel);
				} else {
				m_backBuffer.Clear(BackColor);
				}
				foreach(Settingitem item in shown_items)
				{
					Point p = item.Location;
					
					// Draws only rows that overlap the visible band from Y_Offset to Y_Offset plus
					// Height.
					if(p.Y+SettingItemHeight >= Y_Offset)
					{
						if(item.Location.Y < Y_Offset + Height)
						{
							item.Render(m_backBuffer, Y_Offset);
						}
					}
				}
			} else {
			base.OnPaint(e);
			}
			e.Graphics.DrawImage(m_backBufferBitmap, 0,0);
		}

		private bool clicked;
		private Point m_mouseDown  = new Point(0,0);
		private Point m_mousePrev = new Point(0,0);
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			clicked = true;
			// A tap that only gives the control focus does not count as a click.
			if(!this.Focused)
			{
				this.Focus();
				clicked = false;
			}
			Capture = true;
			m_mouseDown.X = e.X;
			m_mouseDown.Y = e.Y;
			
			m_mousePrev = m_mouseDown;
		}
		
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			
			if(e.Button==MouseButtons.Left)
			{
				Point p = new Point(e.X, e.Y);
				// Finger movement up gives a positive delta, which scrolls the list down.
				int deltaY = m_mousePrev.Y - p.Y;
				// Movement of more than half a row from the press point turns the gesture into a
				// drag, which cancels the click.
				if(Math.Abs(m_mouseDown.X-p.X) > SettingItemHeight/2 || Math.Abs(m_mouseDown.Y-p.Y) > SettingItemHeight/2)
				{
					clicked = false;
				}
				m_mousePrev = p;
				
				// Scrolls only when the shown rows are taller than the control.
				if(Height<shown_items.Count*SettingItemHeight)
				{
					Y_Offset+= deltaY;
					
					if(Y_Offset<0)
					{
						Y_Offset = 0;
					} 
					else if(Y_Offset>shown_items.Count*SettingItemHeight - Height)
					{
						Y_Offset= shown_items.Count*SettingItemHeight - Height;
					}
				}
				Invalidate();
			}
		}
		
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			Point p = new Point(e.X, e.Y);
			
			if(Math.Abs(m_mouseDown.X-p.X) > SettingItemHeight/2 || Math.Abs(m_mouseDown.Y-p.Y) > SettingItemHeight/2)
			{
				clicked = false;
			}
			
			if(clicked)
			{
				// Turns the tap into a row index. With e.Y 50, offset 70 and rows of 40, (50 + 70)
				// / 40 = 3, the fourth shown row. Taps below the last row select nothing.
				int selected_ = (e.Y + Y_Offset)/SettingItemHeight;
				if(selected_<shown_items.Count)
				{
					shown_items[selected_].Select();
				}
				
			}
			Invalidate();
		}
	}
}
