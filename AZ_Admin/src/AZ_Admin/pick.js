// Hands a picked value back to the form of the page that opened the picker.
function pick(field, value, other) {
  var form = window.opener.document.forms[0];
  form[field].value = value;
  if (other && form[other]) form[other].value = '';
  form.submit();
  window.close();
}
