/*
 * Holds five independent true/false choices, each false by default, that callers set to mark which
 * data sets are selected.
 */
namespace Modes.DataAccess
{
    public class SelectedCSV
    {
        public SelectedCSV() { }

        public bool График_агрегатов { get; set; }
        public bool Ограничения_агрегатов { get; set; }
        public bool Ограничения_блоков { get; set; }
        public bool Ограничения_котлоагрегатов { get; set; }
        public bool Интегральные_ограничения { get; set; }

    }
}
