/*
 * Holds two 16-bit settings as a mutable object whose properties each read or write their own
 * field, unchecked, starting at zero.
 */
using System;

namespace Peldenor.Configuration.Platinum
{
    public class CAnnunciator_Annunciator_2
    {
        private UInt16 _db_annunciator_state;

        public UInt16 DB_ANNUNCIATOR_STATE
        {
            get { return _db_annunciator_state; }
            set { _db_annunciator_state = value; }
        }

        private UInt16 _db_annunciator_2_mode;

        public UInt16 DB_ANNUNCIATOR_2_MODE
        {
            get { return _db_annunciator_2_mode; }
            set { _db_annunciator_2_mode = value; }
        }

    }
}
