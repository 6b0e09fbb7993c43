/*
 * Holds a WPF view control that only loads its XAML layout, and a bindable item describing one
 * calendar: its checked state, id, summary, background brush and description. Each setter stores a
 * new value and raises PropertyChanged with the property's name, so bound controls refresh.
 */
using System.ComponentModel;


using Oblatix.CyveTor.Common;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Oblatix.CyveTor.Client.Main.Views;
using System.Windows.Media;
using Google.Apis.Calendar.v3.Data;
using System.Windows;



namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
	public partial class AddGoogleCalendarTimelineView : ViewControl
	{
		public AddGoogleCalendarTimelineView()
		{
			// Loads the controls declared in the matching XAML markup.
			InitializeComponent();
		}
	}

	public class GoogleCalendarListItem : INotifyPropertyChanged
	{
		private bool m_IsChecked;
		private string m_Id;
		private string m_Summary;
		private SolidColorBrush m_BackgroundColor;
		private string m_Description;

		public bool IsChecked
		{
			get
			{
				return m_IsChecked;
			}
			set
			{
				// Equal values return early, so bindings get no notification when nothing changed.
				if (m_IsChecked == value)
					return;
				m_IsChecked = value;
				OnPropertyChanged("IsChecked");
			}
		}

		public string Id
		{
			get
			{
				return m_Id;
			}
			set
			{
				if (m_Id == value)
					return;
				m_Id = value;
				OnPropertyChanged("Id");
			}
		}

		public string Summary
		{
			get
			{
				return m_Summary;
			}
			set
			{
				if (m_Summary == value)
					return;
				m_Summary = value;
				OnPropertyChanged("Summary");
			}
		}

		public SolidColorBrush BackgroundColor
		{
			get
			{
				return m_BackgroundColor;
			}
			set
			{
				// SolidColorBrush comparison is by reference, so a new brush of the same color
				// still notifies.
				if (m_BackgroundColor == value)
					return;
				m_BackgroundColor = value;
				OnPropertyChanged("BackgroundColor");
			}
		}

		public string Description
		{
			get
			{
				return m_Description;
			}
			set
			{
				if (m_Description == value)
					return;
				m_Description = value;
				OnPropertyChanged("Description");
			}
		}

		/// <summary>
		/// Starts with an empty handler, so raising it works with no subscribers.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged = delegate { };

		protected void OnPropertyChanged(string propertyName)
		{
            // Copying to a local first keeps the checked handler from changing before it is
            // called.
            PropertyChangedEventHandler propertyChangedEventHandler = this.PropertyChanged;
			if (propertyChangedEventHandler != null)
				propertyChangedEventHandler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
