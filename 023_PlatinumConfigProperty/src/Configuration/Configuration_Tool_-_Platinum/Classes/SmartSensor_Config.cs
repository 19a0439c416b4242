/*
 * Defines the control values for strings: 0 ends a string and values with bit 7 set are escape
 * codes. Some codes carry a small number in their own bits: a shift count sits in bits 0–2 and a
 * field width in bits 4–6, each read with its paired mask and shift members. Other codes stand for
 * an item to insert. Several members share a value, so ENDOFSTRING, FIELD_SHIFT_0 and
 * FIELD_SHIFT_SHIFT are all 0, and turning such a value back into a name may not give the intended
 * member.
 */
namespace Peldenor.Sensor.SmartSensor
{
    public enum String_Escape_Codes : int
    {
        // end marker
        ENDOFSTRING             = 0x00,

        // code masks    
        ESCAPE_CODE_MASK        = 0x80, //-- bit 7
        /// <summary>
        /// Bit 3 separates the insertion codes, which all have it set, from SHIFT_WIDTH_CODE and
        /// the width codes, which have bit 7 without it.
        /// </summary>
        SPECIFIC_CODE_MASK      = 0x08, //-- bit 3
    
        // escape sequence start codes    
        SHIFT_WIDTH_CODE        = (ESCAPE_CODE_MASK | 0x01),   //-- 129 (0x81)
    
        // field shift immediate codes
        FIELD_SHIFT_0           = 0,                        //-- 0
        FIELD_SHIFT_1           = 1,                        //-- 1
        FIELD_SHIFT_2           = 2,                        //-- 2
        FIELD_SHIFT_3           = 3,                        //-- 3
        FIELD_SHIFT_4           = 4,                        //-- 4
        FIELD_SHIFT_5           = 5,                        //-- 5
        FIELD_SHIFT_6           = 6,                        //-- 6
        FIELD_SHIFT_7           = 7,                        //-- 7

        // field shift immediate mask and shift    
        FIELD_SHIFT_MASK        = 0x07, 
        /// <summary>
        /// Shift counts sit in the low three bits, so (code &amp; 0x07) &gt;&gt; 0 gives 0 to 7.
        /// </summary>
        FIELD_SHIFT_SHIFT       = 0,    
    
        // field width immediate codes    
        FIELD_WIDTH_1           = 0x90, //-- 144
        FIELD_WIDTH_2           = 0xA0, //-- 160
        FIELD_WIDTH_3           = 0xB0, //-- 176
        FIELD_WIDTH_4           = 0xC0, //-- 192
        FIELD_WIDTH_5           = 0xD0, //-- 208
        FIELD_WIDTH_6           = 0xE0, //-- 224
        FIELD_WIDTH_7           = 0xF0, //-- 240

        // field width immediate mask anf shift    
        FIELD_WIDTH_MASK        = 0x70, 
        /// <summary>
        /// Example: FIELD_WIDTH_3 is 0xB0, and (0xB0 &amp; 0x70) &gt;&gt; 4 gives 3.
        /// </summary>
        FIELD_WIDTH_SHIFT       = 4,
    
        // string insertions    
        SENSOR_TYPE             = (SPECIFIC_CODE_MASK | 0x80 | 0x00) , //-- 136 (0x88)
        /// <summary>
        /// Each value ORs a selector with bit 7 and bit 3, so 0x80 | 0x08 | 0x01 gives 0x89. Where
        /// the selector already has bit 3, as 0x7C does, the OR leaves that bit alone and gives
        /// 0xFC.
        /// </summary>
        SENSOR_CONFIG           = (SPECIFIC_CODE_MASK | 0x80 | 0x01) , //-- 137 (0x89)
        OUTPUT_TYPE             = (SPECIFIC_CODE_MASK | 0x80 | 0x04) , //-- 140 (0x8C)
        OUTPUT_CONFIG           = (SPECIFIC_CODE_MASK | 0x80 | 0x06) , //-- 142 (0x8E)
        DEVICE_PARAMETER_0      = (SPECIFIC_CODE_MASK | 0x80 | 0x10) , //-- 152 (0x98)
        DEVICE_PARAMETER_1      = (SPECIFIC_CODE_MASK | 0x80 | 0x11) , //-- 153 (0x99)
        DEVICE_PARAMETER_2      = (SPECIFIC_CODE_MASK | 0x80 | 0x12) , //-- 154 (0x9A)
        DEVICE_PARAMETER_3      = (SPECIFIC_CODE_MASK | 0x80 | 0x13) , //-- 155 (0x9B)
        DEVICE_PARAMETER_4      = (SPECIFIC_CODE_MASK | 0x80 | 0x14) , //-- 156 (0x9C)
        DEVICE_PARAMETER_5      = (SPECIFIC_CODE_MASK | 0x80 | 0x15) , //-- 157 (0x9D)
        DEVICE_PARAMETER_6      = (SPECIFIC_CODE_MASK | 0x80 | 0x16) , //-- 158 (0x9E)
        DEVICE_PARAMETER_7      = (SPECIFIC_CODE_MASK | 0x80 | 0x17) , //-- 159 (0x9F)
        PARAMETER_NAME          = (SPECIFIC_CODE_MASK | 0x80 | 0x28) , //-- 168 (0xA8)
        FB_PARAMETER_NAME       = (SPECIFIC_CODE_MASK | 0x80 | 0x29) , //-- 169 (0xA9)
        FB_NAME                 = (SPECIFIC_CODE_MASK | 0x80 | 0x2A) , //-- 170 (0xAA)
        CONFIG_LIST             = (SPECIFIC_CODE_MASK | 0x80 | 0x7C) , //-- 252 (0xFC)
        DEVICE_NAME_STRING      = (SPECIFIC_CODE_MASK | 0x80 | 0x7D) , //-- 253 (0xFD)
        CALIBRATIONLIST         = (SPECIFIC_CODE_MASK | 0x80 | 0x7E) , //-- 254 (0xFE)
        /// <summary>
        /// ENDOFLIST sets every bit of the low byte, giving 0xFF.
        /// </summary>
        ENDOFLIST               = (SPECIFIC_CODE_MASK | 0x80 | 0x7F) , //-- 255 (0xFF)
    };
}
