/*
 * Looks up user-interface text by key in an English or a Russian table, choosing the language once
 * when an instance is built from the stored "lang" preference, which defaults to "eng". Because
 * the preference is read only in the constructor, changing it later affects only instances created
 * afterward. Both tables must hold the same keys for lookups to succeed in either language.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using System.Collections.Generic;

namespace LED_HAT_V5_android_V1
{
    class Localization
    {
        /// <summary>
        /// Holds the language code read at construction; translate compares it case-sensitively
        /// against "eng" and "rus".
        /// </summary>
        string lang;

        /// <summary>
        /// English strings keyed by identifier; the "hrs/", "min/" and "sec/" keys are separate
        /// entries from "hrs", "min" and "sec", so each form must be added to both tables.
        /// </summary>
        private Dictionary<string, string> eng = new Dictionary<string, string>
        {

            ["workSpace"] = "Work space",
            ["toolBar"] = "Settings",
            ["mp_bat_title"] = "Battery status",
            ["mp_conntion status_title"] = "Connection status",
            ["mp_n_conn"] = "not connected",
            ["mp_p_conn"] = "connected",
            ["discBtn"]= "Disconnect",
            ["cBtn"] = "Connect",
            ["mp_pa_address"] = "Device address",
            ["mp_pa_name_dev"] = "Nmae of the device ",
            ["mp_pa_pwm"] = "PWM duty cycle ",
            ["mp_pa_time"] = "Time",
            ["hrs"] = "hrs",
            ["min"] = "min",
            ["sec"] = "sec",
            ["hrs/"] = "hrs/",
            ["min/"] = "min/",
            ["sec/"] = "s",
            ["mp_pa_title"] = "Process attributes ",
            ["mp_sec_left"] = "Seconds left",
            ["mp_start_btn"]= "Start",
            ["mp_stop_btn"]= "Stop",
            ["mp_title"] = "Work space ",
            ["st_dc_title"] = "Duty Cycle",
            ["st_pa_duty"] = "Duty",
            ["st_pa_myDevice"] = "My Device",
            ["st_pa_time"] = "Time",
            ["st_title"] = "Settings",
            ["st_lang"] = "Language selection",
            ["st_tp_hrs"]= "Hours",
            ["st_tp_min"]= "Minutes",
            ["st_tp_sec"]= "Seconds",
            ["st_scan"] = "scan",
            ["cp_titile"] = "Connetion page",
            ["cp_btn"] = "Scan",
            ["lock"] = "lock",
            ["unlock"] = "unlock",
            
        };
        /// <summary>
        /// Russian strings under the same keys as the English table; some values keep trailing
        /// spaces or an embedded newline, as in "st_pa_myDevice", and render exactly as stored.
        /// </summary>
        private Dictionary<string, string> rus = new Dictionary<string, string>
        {

            ["workSpace"] = "Главная",
            ["toolBar"] = "Настройки",
            ["mp_bat_title"] = "Уровень заряда",
            ["mp_conntion status_title"] = "Cтатус соединения ",
            ["mp_n_conn"] = "нет соединения ",
            ["mp_p_conn"] = "соединено ",
            ["discBtn"] = "Отключить",
            ["cBtn"] = "Подключить",
            ["mp_pa_address"] = "Адрес устройства",
            ["mp_pa_name_dev"] = "Имя устройства",
            ["mp_pa_pwm"] = "Процент ШИМ ",
            ["mp_pa_time"] = "Время",
            ["hrs"] = "ч",
            ["min"] = "мин",
            ["sec"] = "сек",
            ["hrs/"] = "ч/",
            ["min/"] = "мин/",
            ["sec/"] = "сек",
            ["mp_pa_title"] = "Параметры процедуры ",
            ["mp_sec_left"] = "Осталось секунд ",
            ["mp_start_btn"] = "Начать",
            ["mp_stop_btn"] = "Стоп",
            ["mp_title"] = "Главная ",
            ["st_dc_title"] = "Процент ШИМ",
            ["st_pa_duty"] = "ШИМ",
            ["st_pa_myDevice"] = "Мое\nустройство",
            ["st_pa_time"] = "Время ",
            ["st_title"] = "Настройки ",
            ["st_lang"] = "Выбор языка",
            ["st_tp_hrs"] = "Часы",
            ["st_tp_min"] = "Минуты",
            ["st_tp_sec"] = "Секунды ",
            ["st_scan"] = "найти",
            ["cp_titile"] = "Найти устройство ",
            ["cp_btn"] = "Найти",
            ["lock"] = "блок.",
            ["unlock"] = "разблок.",


};
        public Localization() {
            // Preferences.Get returns "eng" when no "lang" value has been saved.
            this.lang = Preferences.Get("lang", "eng") ;
        }
        /// <summary>
        /// For example, with lang "rus" and key "cBtn" it returns "Подключить"; a key absent from
        /// the selected table makes the dictionary indexer throw KeyNotFoundException, and a null
        /// key throws ArgumentNullException.
        /// </summary>
        public string translate(string key)
        {
            if (lang == "eng")
            {
                return eng[key];
            }
            else if (lang == "rus")
            {
                return rus[key];
            }
            // Any other language code, such as "de", yields "error" for every key without
            // consulting either table.
            return "error";
        }


    }
}
