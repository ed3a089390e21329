/*
 * Client script of the web panel.
 *
 * The server code writes HTML that calls the functions below (pager, navigation bars, edit
 * pages, schedules). On document ready the script starts Foundation (top bar, off-canvas menu,
 * tooltips, tabs) and then sets up the jQuery UI dialogs and datepickers, the tab tracking of
 * EditUser and the photo upload of EditUser.
 *
 * Needs: js/vendor/jquery.js, js/foundation.min.js and js/jquery-ui.js loaded before it, and
 * one <form> (the ASP.NET server form) on the page.
 */

// ---------------------------------------------------------------------------------------------
// Helpers
// ---------------------------------------------------------------------------------------------

// Element by id. An element may be passed too (e.g. when a caller wrote an id without quotes,
// the browser hands over the element of that id).
function getElement(idOrElement) {
    if (idOrElement === null || idOrElement === undefined) {
        return null;
    }
    if (typeof idOrElement === "string") {
        return document.getElementById(idOrElement);
    }
    if (idOrElement.jquery) {
        return idOrElement[0] || null;
    }
    return idOrElement;
}

// Sets a hidden field to "true" (nothing happens when the page has no such field)
function setFieldTrue(id) {
    var field = getElement(id);
    if (field) {
        field.value = "true";
    }
}

// True when a field holds "true" (the server writes "true"/"false")
function isFieldTrue(field) {
    return !!field && String(field.value).toLowerCase() === "true";
}

// The server form of the page (ASP.NET renders exactly one)
function getServerForm() {
    return document.forms.length > 0 ? document.forms[0] : null;
}

// Stops the default action of the event being handled (href="#" of the calling link)
function preventCurrentEvent() {
    var e = window.event;
    if (e && e.preventDefault) {
        e.preventDefault();
    }
}

// ---------------------------------------------------------------------------------------------
// Pager: Foundation.Utilities.DisplayPagination writes
//   <a onclick="moveToPage(3, 'hpPageNumber', 'buttonChangePage')" href="#">3</a>
// ---------------------------------------------------------------------------------------------

// Writes the page number into the hidden field and posts back through the (hidden) button,
// whose server Click handler reads the field.
function moveToPage(page, hiddenId, buttonId) {
    preventCurrentEvent();

    var hidden = getElement(hiddenId);
    var button = getElement(buttonId);

    if (hidden) {
        hidden.value = page;
    }

    if (button) {
        // asp:Button (submit input, or input with __doPostBack onclick) or asp:LinkButton
        button.click();
    } else {
        // no button on the page: plain postback, the server sees only the field
        var form = getServerForm();
        if (form) {
            form.submit();
        }
    }
    return false;
}

// ---------------------------------------------------------------------------------------------
// Unsaved changes on the edit pages
// ---------------------------------------------------------------------------------------------

// True when any hidden "hp...Changed" field (hpValuesChanged included) says "true"
function valuesChanged() {
    var changed = false;
    $("input[type=hidden]").each(function () {
        if (/^hp\w*Changed$/.test(this.id) && isFieldTrue(this)) {
            changed = true;
            return false;
        }
    });
    return changed;
}

// Menu links of the edit pages. With unsaved changes the UnsavedChangesDlg asks first: its
// buttons post back and the server redirects to hpRedirectAddress (after saving, for Yes).
function RedirectIfNotChanged(url) {
    preventCurrentEvent();

    if (valuesChanged()) {
        var address = getElement("hpRedirectAddress");
        if (address && getElement("UnsavedChangesDlg")) {
            address.value = url;
            ShowDialog("UnsavedChangesDlg");
            return false;
        }
    }
    window.location.href = url;
    return false;
}

// onchange of text boxes, text areas and drop-downs: marks the field and the page as changed
function ValueChangedTextBox(ctrlId, hiddenId) {
    setFieldTrue(hiddenId);
    setFieldTrue("hpValuesChanged");
}

// onchange of a check box: marks it as changed and shows the text of its state in the label
function ValueChangedCheckBox(chbId, hiddenId, labelId, textUnchecked, textChecked) {
    var chb = getElement(chbId);
    // an asp:CheckBox may carry its attributes on a wrapping span: take the box inside
    if (chb && chb.type !== "checkbox") {
        chb = $(chb).find("input[type=checkbox]")[0] || chb;
    }

    setFieldTrue(hiddenId);
    setFieldTrue("hpValuesChanged");

    var label = getElement(labelId);
    if (chb && label) {
        // the server fills the same label with InnerHtml
        $(label).html(chb.checked ? textChecked : textUnchecked);
    }
}

// ---------------------------------------------------------------------------------------------
// Schedules: hour and minute boxes
//   onchange="validateHour(this);"   onkeydown="keyDown(this, event, 0, 23, 6)"
//   onchange="validateMinute(this)"  onkeydown="keyDown(this, event, 0, 59, 15)"
// ---------------------------------------------------------------------------------------------

// Makes the box hold a whole number in min..max. A number out of range is clamped; text that
// is no number gets back the value the server wrote (or min).
function validateNumber(el, min, max) {
    var value = parseInt($.trim(el.value), 10);

    if (isNaN(value)) {
        value = parseInt(el.defaultValue, 10);
        if (isNaN(value)) {
            value = min;
        }
    }
    if (value < min) {
        value = min;
    }
    if (value > max) {
        value = max;
    }

    el.value = String(value);
    return true;
}

function validateHour(el) {
    return validateNumber(el, 0, 23);
}

function validateMinute(el) {
    return validateNumber(el, 0, 59);
}

// Arrow keys step the value by 1; Page Up/Down and Shift+arrows jump to the next multiple of
// step (hours 0, 6, 12, 18; minutes 0, 15, 30, 45). The value stays within min..max.
function keyDown(el, event, min, max, step) {
    event = event || window.event;

    var key = event.key || event.keyCode;
    var up;
    var big;

    switch (key) {
        case "ArrowUp": case "Up": case 38:
            up = true; big = event.shiftKey;
            break;
        case "ArrowDown": case "Down": case 40:
            up = false; big = event.shiftKey;
            break;
        case "PageUp": case 33:
            up = true; big = true;
            break;
        case "PageDown": case 34:
            up = false; big = true;
            break;
        default:
            // any other key types as usual
            return true;
    }

    var value = parseInt($.trim(el.value), 10);
    if (isNaN(value)) {
        value = min;
    } else if (big && step > 0) {
        value = up ? (Math.floor(value / step) + 1) * step : (Math.ceil(value / step) - 1) * step;
    } else {
        value = up ? value + 1 : value - 1;
    }

    if (value < min) {
        value = min;
    }
    if (value > max) {
        value = max;
    }

    el.value = String(value);

    if (event.preventDefault) {
        event.preventDefault();
    }
    return false;
}

// ---------------------------------------------------------------------------------------------
// Dialogs
//
// A dialog is a server div whose id ends in "Dlg" (its Title attribute is the dialog title).
// It opens on page load when its hidden field hpShow<Name>Dlg is "true"; three fields of
// EditUser are named differently, see DIALOG_FIELD_EXCEPTIONS. The field is one-shot: it is
// set back to "false" when its dialog opens, so the next postback (a button of the dialog)
// does not open the dialog again unless the server sets it to "true" again.
// Links open dialogs client-side with ShowDialog('DeleteDlg') (delete, terminate buttons).
// ---------------------------------------------------------------------------------------------

// hidden field -> dialog, where the rule hpShow<Name>Dlg -> <Name>Dlg does not hold (EditUser)
var DIALOG_FIELD_EXCEPTIONS = {
    hpShowCreateAndSendAuth: "CreateAndSendCredentialsDlg",
    hpShowCreateAndSendMailSentDlg: "MailCreateAndSendSentDlg",
    hpShowInvalidFileFormatDlg: "FileNotImageDlg"
};

// The dialog id that a hidden field opens, or null when the field is no dialog switch
// (e.g. hpShowSelectPlaceDlgSelectedPlace holds an id)
function dialogIdOfField(fieldId) {
    if (DIALOG_FIELD_EXCEPTIONS.hasOwnProperty(fieldId)) {
        return DIALOG_FIELD_EXCEPTIONS[fieldId];
    }
    var match = /^hpShow(\w+Dlg)$/.exec(fieldId);
    return match ? match[1] : null;
}

// Width that fits small screens; a dialog may ask for more with data-dialog-width="600"
function dialogWidth($dlg) {
    var wanted = parseInt($dlg.attr("data-dialog-width"), 10) || 500;
    return Math.min(wanted, $(window).width() - 20);
}

// Makes a jQuery UI dialog of the div. It stays inside the <form> so that its asp:Buttons post
// back (jQuery UI would otherwise move it to the end of <body>).
function initDialog($dlg) {
    if ($dlg.hasClass("ui-dialog-content")) {
        return;
    }
    // a dialog hidden in the markup with class "hide" would stay hidden inside the dialog
    $dlg.removeClass("hide");
    $dlg.dialog({
        autoOpen: false,
        modal: true,
        appendTo: "form",
        resizable: false,
        closeOnEscape: true,
        width: dialogWidth($dlg)
    });
}

// Closes the mobile off-canvas menu (a menu link may open the UnsavedChangesDlg). Returns
// true when it was open.
function closeOffCanvas() {
    var $wrap = $(".off-canvas-wrap.move-right, .off-canvas-wrap.move-left");
    $wrap.removeClass("move-right move-left");
    return $wrap.length > 0;
}

// Opens the dialog with the given id. Returns false, so onclick="return ShowDialog('X');"
// also stops the link.
function ShowDialog(dialogId) {
    preventCurrentEvent();

    var $dlg = $("#" + dialogId);
    if ($dlg.length === 0) {
        return false;
    }
    initDialog($dlg);

    var open = function () {
        $dlg.dialog("option", "width", dialogWidth($dlg));
        $dlg.dialog("open");
    };
    // the page slides back when the menu closes (0.5 s); open the dialog after that, or it
    // would be placed on the moving page and end up beside the screen
    if (closeOffCanvas()) {
        window.setTimeout(open, 550);
    } else {
        open();
    }
    return false;
}

// Sets up every dialog of the page and opens those whose hidden field says "true"
function initDialogs() {
    $("div[id$='Dlg']").each(function () {
        initDialog($(this));
    });

    $("input[type=hidden][id^='hpShow']").each(function () {
        var dialogId = dialogIdOfField(this.id);
        if (dialogId && isFieldTrue(this) && getElement(dialogId)) {
            this.value = "false";
            ShowDialog(dialogId);
        }
    });
}

// ---------------------------------------------------------------------------------------------
// Datepickers: the server parses the dates as yyyy/MM/dd and writes the texts of the
// calendar into the hidden fields hpRDT... in the page language.
// ---------------------------------------------------------------------------------------------

// the date inputs of the pages (EditEHSAppliedTraining, EditEHSContract and its AddPersonDlg,
// EHSContractList, EHSHistoryContractList, LTRList); class "datepicker" works for others
var DATEPICKER_SELECTOR = "input.datepicker, #datepicker, #dateStartPicker, #dateStopPicker, " +
    "#tbFrom, #tbTo, #tbAddPersonDlgFrom, #tbAddPersonDlgTo";

var RDT_MONTHS = ["January", "February", "March", "April", "May", "June", "July", "August",
    "September", "October", "November", "December"];
var RDT_MONTHS_3L = ["Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct",
    "Nov", "Dec"];
var RDT_DAYS = ["Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday"];
var RDT_DAYS_3L = ["Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat"];
var RDT_DAYS_2L = ["Su", "Mo", "Tu", "We", "Th", "Fr", "Sa"];

// Text of the hidden field hpRDT<name>, or the fallback when the field is missing or empty
function rdtText(name, fallback) {
    var field = getElement("hpRDT" + name);
    return field && field.value ? field.value : fallback;
}

// Texts of hpRDT<name><suffix> for each name (the English names are the fallback)
function rdtList(names, suffix, fallbacks) {
    return $.map(names, function (name, i) {
        return rdtText(name + suffix, fallbacks[i]);
    });
}

// The datepicker options from the hidden fields
function datepickerOptions() {
    return {
        dateFormat: "yy/mm/dd",
        firstDay: 1,
        changeMonth: true,
        changeYear: true,
        showButtonPanel: true,
        showWeek: getElement("hpRDTWeek_2l") !== null,
        closeText: rdtText("Done", "Done"),
        prevText: rdtText("Prev", "Prev"),
        nextText: rdtText("Next", "Next"),
        currentText: rdtText("Today", "Today"),
        monthNames: rdtList(RDT_MONTHS, "", RDT_MONTHS),
        monthNamesShort: rdtList(RDT_MONTHS_3L, "_3l", RDT_MONTHS_3L),
        dayNames: rdtList(RDT_DAYS, "", RDT_DAYS),
        dayNamesShort: rdtList(RDT_DAYS_3L, "_3l", RDT_DAYS_3L),
        dayNamesMin: rdtList(RDT_DAYS_2L, "_2l", RDT_DAYS_2L),
        weekHeader: rdtText("Week_2l", "Wk")
    };
}

function initDatepickers() {
    var $inputs = $(DATEPICKER_SELECTOR).filter("input");
    if ($inputs.length > 0) {
        // choosing a date fires "change", so the onchange="ValueChangedTextBox(...)" runs
        $inputs.datepicker(datepickerOptions());
    }
}

// ---------------------------------------------------------------------------------------------
// EditUser tabs: <ul class="tabs" data-tab> with <li id="tab1Container"><a href="#panel1">.
// The server shows the tab named in hpActiveTab ("tab1", "tab2", "tab3"); the script keeps the
// field up to date when the user changes the tab, so a postback comes back to the same tab.
// ---------------------------------------------------------------------------------------------

// "tab2" for the <li id="tab2Container"> or the <li> whose link is href="#panel2"
function tabNameOf($li) {
    var match = /^(tab\d+)Container$/.exec($li.attr("id") || "");
    if (match) {
        return match[1];
    }
    match = /#panel(\d+)$/.exec($li.children("a").attr("href") || "");
    return match ? "tab" + match[1] : null;
}

function initTabs() {
    var $activeTab = $("#hpActiveTab");
    if ($activeTab.length === 0) {
        return;
    }

    // Foundation raises "toggled" on the tab bar itself (it does not bubble)
    $("[data-tab]").on("toggled", function (event, tab) {
        var name = tabNameOf($(tab));
        if (name) {
            $activeTab.val(name);
        }
    });

    // The server has marked the active tab already; open it here too if it has not
    var wanted = $activeTab.val();
    if (!wanted) {
        return;
    }
    $("[data-tab] > li").each(function () {
        var $li = $(this);
        if (tabNameOf($li) === wanted && !$li.hasClass("active") && !$li.hasClass("hide")) {
            Foundation.libs.tab.toggle_active_tab($li);
        }
    });
}

// ---------------------------------------------------------------------------------------------
// EditUser photo: the Modify links (modifyButton1/2) open the file chooser of fotoFileUpload;
// a chosen file is posted back at once (the server reads the upload on any postback). Wired
// here because the server clears the attributes of fotoFileUpload after each upload.
// ---------------------------------------------------------------------------------------------

function initPhotoUpload() {
    var $file = $("#fotoFileUpload");
    if ($file.length === 0) {
        return;
    }

    $("#modifyButton1, #modifyButton2").on("click", function (event) {
        event.preventDefault();
        if (!$(this).hasClass("disabled")) {
            $file[0].click();
        }
    });

    $file.on("change", function () {
        if (this.value) {
            var form = this.form || getServerForm();
            if (form) {
                form.submit();
            }
        }
    });
}

// ---------------------------------------------------------------------------------------------
// Start
// ---------------------------------------------------------------------------------------------

$(function () {
    $(document).foundation();

    // a disabled link (class "disabled", its onclick emptied by the server) does nothing
    $(document).on("click", "a.disabled", function (event) {
        event.preventDefault();
    });

    initDatepickers();
    initTabs();
    initPhotoUpload();
    initDialogs();
});
