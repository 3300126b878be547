/*
 * Shows an Android CalendarView whose selectable range runs from now, or the earliest start of any
 * exportable event, to one day later, or the latest end of any exportable event. free disposes the
 * widget after the base cleanup.
 */
using Android.Views;
using Android.Widget;

using shared_base;

namespace dradavex.android {
    public class ApCalendarView : GuiView {
        private ListViewModel model;
        private CalendarView calendarView;

        public ApCalendarView(ListViewModel model)
            : base(model) {
            this.model = model;
            this.calendarView = new CalendarView(MainActivity.CURRENT);
            long minDate = Java.Lang.JavaSystem.CurrentTimeMillis();
            // 86400000 ms is 24 hours, so with no exportable events the range is exactly one day
            // starting now.
            long maxDate = minDate + 86400000L;
            System.Collections.Generic.List<ListItemModel> list = model.getListItems();
            foreach (ListItemModel item in list) {
                if (item.isExportableKalendarEvent()) {
                    minDate = System.Math.Min(minDate, item.getEventBegin());
                    maxDate = System.Math.Max(maxDate, item.getEventEnd());
                }
            }
            this.calendarView.MinDate = minDate;
            this.calendarView.MaxDate = maxDate;
            this.setContent(this.calendarView);
        }

        public override void free() {
            base.free();
            this.calendarView.Dispose();
            this.calendarView = null;
        }
    }
}
