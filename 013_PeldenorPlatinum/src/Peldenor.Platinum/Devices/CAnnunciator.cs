/*
 * Holds annunciator settings in two small classes, each with an unnumbered state value and a
 * numbered mode value, plus an empty class with no members. Every property passes straight through
 * to its own field.
 */
namespace Peldenor.Platinum
{
    using System;

    public class CAnnunciator
    {

    }

    public class CAnnunciator_Annunciator_1
    {
        private UInt16 _db_annunciator_state;
        private UInt16 _db_annunciator_1_mode;

        public UInt16 DB_ANNUNCIATOR_STATE
        {
            get { return _db_annunciator_state; }
            set { _db_annunciator_state = value; }
        }

        public UInt16 DB_ANNUNCIATOR_1_MODE
        {
            get { return _db_annunciator_1_mode; }
            set { _db_annunciator_1_mode = value; }
        }
    }

    /// <summary>
    /// Same shape as Annunciator_1, but declares no common base type with it.
    /// </summary>
    public class CAnnunciator_Annunciator_2
    {
        private UInt16 _db_annunciator_state;
        private UInt16 _db_annunciator_2_mode;

        public UInt16 DB_ANNUNCIATOR_STATE
        {
            get { return _db_annunciator_state; }
            set { _db_annunciator_state = value; }
        }

        public UInt16 DB_ANNUNCIATOR_2_MODE
        {
            get { return _db_annunciator_2_mode; }
            set { _db_annunciator_2_mode = value; }
        }
    }
}
