using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.ComponentModel;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;

namespace PlatinumView
{
	/**
	 * Représente un sélecteur personnalisable utilisable dans une interface generique.
	 **/
	public partial class PopupDBSelector : ObjectSelector<StringResource>, INotifyPropertyChanged
	{
		/**
		 * Un PlatniumObjectSelector peut être appelé par plusieurs autres, qui ont besoin de distinguer leurs évènements.
		 * C'est donc le seul paramètre qui est modifié pour l'evènement.
		 **/
		public event RoutedEventHandler selectionChanged;
		public event RoutedEventHandler popupOpens;
		public event RoutedEventHandler popupCloses;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Copies the handler to a local first, so an unsubscribe between the null check and the
		/// call cannot leave a null delegate to invoke.
		/// </summary>
		private void onPropertyChanged(string name)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (null != handler)
				handler(this, new PropertyChangedEventArgs(name));
		}

		/*
		 * Les différentes propriétés utiles pour le contrôle.
		 */
		private static StringResource emptySelection = new StringResource("-1", "errorImage");

		/// <summary>
		/// Each property below raises PropertyChanged only through its CLR setter. A binding or a
		/// direct SetValue call skips onPropertyChanged.
		/// </summary>
		public static readonly DependencyProperty SelectionnablesProperty =
			DependencyProperty.Register("Selectionnables", typeof(HashSet<string>), typeof(PopupDBSelector));
		public HashSet<string> Selectionnables
		{
			get { return (HashSet<string>)GetValue(SelectionnablesProperty); }
			set 
			{ 
				SetValue(SelectionnablesProperty, value); 
				onPropertyChanged("Selectionnables");
			}
		}

		public static readonly DependencyProperty CaptionVisibilityProperty =
			DependencyProperty.Register("CaptionVisibility", typeof(Visibility), typeof(PopupDBSelector));
		public Visibility CaptionVisibility
		{
			get { return (Visibility)GetValue(CaptionVisibilityProperty); }
			set 
			{ 
				SetValue(CaptionVisibilityProperty, value); 
				onPropertyChanged("CaptionVisibility");
			}
		}

		public static readonly DependencyProperty DetailsVisibilityProperty =
			DependencyProperty.Register("DetailsVisibility", typeof(Visibility), typeof(PopupDBSelector));
		public Visibility DetailsVisibility
		{
			get { return (Visibility)GetValue(DetailsVisibilityProperty); }
			set 
			{ 
				SetValue(DetailsVisibilityProperty, value); 
				onPropertyChanged("DetailsVisibility");
			}
		}

		public static readonly DependencyProperty CaptionTextProperty =
			DependencyProperty.Register("CaptionText", typeof(string), typeof(PopupDBSelector));
		public string CaptionText
		{
			get { return (string)GetValue(CaptionTextProperty); }
			set 
			{ 
				SetValue(CaptionTextProperty, value); 
				onPropertyChanged("CaptionText");
			}
		}

		public static readonly DependencyProperty ForbiddenProperty =
			DependencyProperty.Register("Forbidden", typeof(bool), typeof(PopupDBSelector));
		public bool Forbidden
		{
			get { return (bool)GetValue(ForbiddenProperty); }
			set 
			{ 
				SetValue(ForbiddenProperty, value); 
				onPropertyChanged("Forbidden");
			}
		}

		/// <summary>
		/// Defaults to true, so the first selectable item is picked unless a caller turns this off.
		/// </summary>
		public static readonly DependencyProperty AutoselectProperty =
			DependencyProperty.Register("Autoselect", typeof(bool), typeof(PopupDBSelector), new PropertyMetadata(true));
		public bool Autoselect
		{
			get { return (bool)GetValue(AutoselectProperty); }
			set 
			{ 
				SetValue(AutoselectProperty, value); 
				onPropertyChanged("Autoselect");
			}
		}

		public static readonly DependencyProperty PlacementPopupProperty =
			DependencyProperty.Register("PlacementPopup", typeof(PlacementMode), typeof(PopupDBSelector));
		public PlacementMode PlacementPopup
		{
			get { return (PlacementMode)GetValue(PlacementPopupProperty); }
			set 
			{ 
				SetValue(PlacementPopupProperty, value); 
				onPropertyChanged("PlacementPopup");
			}
		}

		private delegate void Refresh();
		private int myIndex;

		/*
		 * Constructeur : initialise la base de données locale
		 * et fixe les variables d'instances
		 */
		public PopupDBSelector()
		{

            // Set before InitializeComponent so the Placement binding on the popup reads Right
            // from the start.
            PlacementPopup = PlacementMode.Right;

            InitializeComponent();
			// Every named element binds against this control's own properties, so each one gets
			// the control as its DataContext.
			toggleButton.DataContext=this;
			popup.DataContext=this;
            defaultPatientImage.DataContext = this;
            myItemsControl.DataContext = this;
            captionContainer.DataContext = this;
            myCaption.DataContext = this;
            currentItemCaption.DataContext = this;
			topLine.DataContext=this;
            
            //Le menu est vide
			Selectionnables=null;
			// The control starts on the empty selection, and the caption shows that sentinel's id.
			Selection=emptySelection;

            currentItemCaption.Content = Selection.myId;
			Collection=new StringResources();
            toggleButton.IsVisibleChanged += new DependencyPropertyChangedEventHandler(toggleButtonVisibilityChanged);
        }

		private void toggleButtonVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
		
			bool visible = (bool) e.NewValue;
			if(!visible)
			{
				// Unchecking closes the popup through the IsOpen binding, so it never stays open
				// over a hidden button.
				toggleButton.IsChecked=false;
			}
		}

		/**
		 * Permet d'initialiser le contrôle avec la collection représentant la base de 
		 * données correspondante.
		 **/
		public void connectToDB(StringResources collection)
		{
			// With no explicit set given, every item in the collection becomes selectable.
			Selectionnables = new HashSet<string>();
			foreach(StringResource i in collection)
			{
				Selectionnables.Add(i.myId);
			}
			Collection=collection;
			
			if(Collection.Count()>0 && Autoselect) chooseSelectable(0);
		}


		/// <summary>
		/// A null set changes nothing. A set with no id found in Collection is rejected:
		/// Selectionnables stays as it was and Selection falls back to the empty sentinel.
		/// </summary>
		public void changeSelectables(HashSet<string> selectables)
		{
			if(selectables!=null)
			{

				//le nouvel ensemble d'elements sélectionnables doit forcement comporter un ou plusieurs
				//éléments de la base de données.
				//si la condition n'est pas satisfaite il est refusé.
                bool common=false;
				foreach(string sr in selectables)
				{
					foreach(StringResource i in Collection)
					{
						if(i.myId.Equals(sr))
						{
							common=true;
						}
					}
				} 
				if(common)
				{
					// Only assigns when the contents differ, so an equal set raises no
					// PropertyChanged.
					if(Selectionnables==null || !Selectionnables.SetEquals(selectables)) Selectionnables=selectables;
				}else
				{
					setEmptySelection();
				}

                //dans autoselect, si on arrive pas à sélectionner on prend un élément
				if(!Autoselect)
				{
					// Without Autoselect, the current selection is kept only if its id still
					// exists in Collection. It is not checked against the new selectable set. With
					// Autoselect, a new item is picked only when the selection is empty.
					common=false;
					foreach(StringResource item in Collection)
					{
						if(item.myId.Equals(Selection.myId))
							common=true;
					}
					if(!common)
					{
						setEmptySelection();
						return ;
					}
				}else
				{
					//si on est dans l'autoselect et qu'auncun élément n'est selectionnable
					//on prend le premier de la liste
					if(Selection.Equals(emptySelection) && Collection.Count()>0) chooseSelectable(0);
					
				}


			}
		}
		
		public static string getEmptySelectionID()
		{
			return emptySelection.myId;
		}

        /**
	 * Permet d'initialiser le contrôle avec la collection représentant la base de 
	 * données correspondante.
	 **/
        public void connectToDB(StringResources collection, HashSet<string> selectables)
        {
            if(collection==null) throw new Exception("DBResourceSelector is unable "+
											"to initialize with null collection");
			// Collection must be assigned before changeSelectables, because the overlap check
			// reads it.
			Collection=collection;
			changeSelectables(selectables);
        }

        /**
		 * permet de sélectionner un éléments à partir de son identifiant
		 * */
		private void chooseSelectable(int index)
		{
            // Walks forward from index and wraps to 0 after the last item until it finds an id in
            // Selectionnables. It does nothing when Selectionnables is null or matches no item.
            // Any exception, such as an out-of-range index on an empty Collection, is swallowed
            // and leaves Selection unchanged.
            try
            {
                StringResource temp = Collection.ElementAt(index);
                string tempId = temp.myId;
				if(Selectionnables!=null)
				{
					if(Selectionnables.Contains(tempId))
					{
						myIndex=0;
                        Selection = temp;
                        currentItemCaption.Content = Selection.myId;
					}else 
					{
						//on passe à l'élément suivant
						int start=index;
						do
						{
							if(index==Collection.Count()-1) index=0;
							else index++;
						}while(index!=start && !Selectionnables.Contains(Collection.ElementAt(index).myId));
						if(index!=start) chooseSelectable(index);
					}
				}
			}catch(Exception)
			{
				
			}
		}

        private void itemClick(object sender, RoutedEventArgs e)
		{
			//on recupere l'element cliqué.
			PlatinumItemButton temp=sender as PlatinumItemButton;
			StringResource selected=(StringResource)temp.AttachedObject;
			
            //ferme le popup avant l'event plus tard.
			popup.IsOpen = false;

			// The click does not set Selection itself. Listeners receive the clicked id and decide
			// what to do with it.
			if(selectionChanged!=null)
				selectionChanged(this, new StringEventArgs(selected.myId));
		}

		/// <summary>
		/// An unknown id leaves the selection unchanged. If ids repeat, the last match wins.
		/// </summary>
		public void selectById(string id)
		{
			for(int i=0;i<Collection.Count;i++)
			{
                StringResource item = Collection.ElementAt(i);
                string itemid = item.myId;
				if(itemid.Equals(id))
				{
					myIndex=i;
					Selection=Collection.ElementAt(myIndex);
                    currentItemCaption.Content = Selection.myId;
				}
			}
		}

		/***
		 * Sélectionne un élément auquel aucune action particulière n'est rattachée.
		 * */
		public void setEmptySelection()
		{
			Selection=emptySelection;
			currentItemCaption.Content = Selection.myId;
		}

		private void popupOpened(object sender, EventArgs e)
		{
			// Passes Name so a listener shared by several selectors can tell which one opened.
			if(popupOpens!=null) popupOpens(this, new StringEventArgs(Name));
		}

		private void popupClosed(object sender, EventArgs e)
		{
			if(popupCloses!=null) popupCloses(this, new StringEventArgs(Name));
		}

		private void widgetLoaded(object sender, RoutedEventArgs e)
		{
			// Only Top and Bottom placements get a fixed 88-unit width. This is checked once at
			// load, so later placement changes are not applied.
			if(PlacementPopup == PlacementMode.Top || PlacementPopup == PlacementMode.Bottom)
			{
				myItemsControl.Width = 88;
			}
		}

		private void toggleButtonEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			bool oldValue=Convert.ToBoolean(e.OldValue);
			bool newValue=Convert.ToBoolean(e.NewValue);
			// Popup.IsOpen is bound two-way to IsChecked, so closing here also unchecks the toggle
			// button.
			if(newValue!=oldValue && newValue==false)
			{
				popup.IsOpen=false;
			}
		}
	}
}
