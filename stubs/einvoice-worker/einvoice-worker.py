#!/usr/bin/env python3
"""Stand-in for the Java e-invoice worker (the "jar" that LocalZugferdWorkerClient,
ImportedInvoiceValidator and LocalKositValidatorClient start); not the real worker.

Started through the stand-in launcher ./java as "java [options] -jar einvoice-worker.py [scenarios]".
It reads one JSON request line on stdin and answers with one JSON line on stdout:
- ZUGFeRD request (an EInvoiceDocument): writes the invoice data as CII XML and embeds it into the
  source PDF with qpdf --add-attachment, at the output path the request names.
- Payment statement request (a PaymentStatementDocument): renders the statement as a plain text
  PDF (Helvetica, not PDF/A-3) in the text the program checks it against.
- Validation request ({"version","action","inputPath"}): checks that the XML (or the XML embedded
  in a PDF) is well formed and carries the root and elements the scenarios file requires, and
  answers with a validation-results report.
A launch that opens with the ready line asks for a permit; the stand-in holds no key to verify a
permit, so it refuses such a request.
"""
import json
import os
import re
import secrets
import subprocess
import sys
import tempfile
import xml.etree.ElementTree as ET
from decimal import Decimal, ROUND_HALF_UP
from xml.sax.saxutils import escape

VERSION = "1"
READY, PERMIT, PERMIT_END = "READY ", "PERMIT ", " END"
HERE = os.path.dirname(os.path.abspath(__file__))


def answer(obj, code=0):
    sys.stdout.write(json.dumps(obj, separators=(",", ":"), ensure_ascii=False) + "\n")
    sys.stdout.flush()
    sys.exit(code)


def fail(message):
    answer({"ok": False, "type": VERSION, "error": message}, 1)


# ---- validation -------------------------------------------------------------------------------

def embedded_xml(pdf_path):
    """The first XML attachment of a PDF, read with qpdf, or None."""
    listing = subprocess.run(["qpdf", "--json=2", "--json-key=attachments", pdf_path],
                             capture_output=True, text=True)
    if listing.returncode not in (0, 3):
        raise ValueError("The PDF could not be read: " + listing.stderr.strip())
    for key, item in json.loads(listing.stdout).get("attachments", {}).items():
        if (item.get("preferredname") or key).lower().endswith(".xml"):
            shown = subprocess.run(["qpdf", "--show-attachment=" + key, pdf_path], capture_output=True)
            return shown.stdout
    return None


def validate(request, scenarios_path):
    with open(scenarios_path, encoding="utf-8") as handle:
        scenarios = json.load(handle)
    namespaces = scenarios["namespaces"]
    errors = []
    with open(request["inputPath"], "rb") as handle:
        content = handle.read()
    if content.startswith(b"%PDF"):
        content = embedded_xml(request["inputPath"])
        if content is None:
            errors.append("The PDF carries no embedded XML invoice.")
    if content is not None:
        try:
            root = ET.fromstring(content)
        except ET.ParseError as error:
            root = None
            errors.append("The XML is not well formed: %s" % error)
        if root is not None:
            required = None
            for name, paths in scenarios["roots"].items():
                prefix, local = name.split(":")
                if root.tag == "{%s}%s" % (namespaces[prefix], local):
                    required = paths
            if required is None:
                errors.append("No scenario matches the root element %s." % root.tag)
            else:
                for path in required:
                    element = root.find(path, namespaces)
                    if element is None or (len(element) == 0 and not (element.text or "").strip()):
                        errors.append("Required element %s is missing or empty." % path)
    report = "<validation-results><assessment status=\"%s\"/>%s</validation-results>" % (
        "rejected" if errors else "accepted",
        "".join("<failed-assert>%s</failed-assert>" % escape(message) for message in errors))
    answer({"ok": True, "valid": not errors, "report": report})


# ---- ZUGFeRD ----------------------------------------------------------------------------------

def cii(document):
    """CII XML of the request. InvoiceMapper fills the model by position, so some names hold
    another value than they say (exchangeRate the buyer reference, taxTotal the net total, ...);
    each is read here for what the mapper puts there."""
    body = document["body"]
    totals = body.get("totals") or {}
    currency = body.get("currency") or ""

    def text(tag, value, attributes=""):
        return "" if value in (None, "") else "<%s%s>%s</%s>" % (tag, attributes, escape(str(value)), tag)

    def amount(tag, value):
        return text(tag, value, ' currencyID="%s"' % escape(currency) if tag == "ram:TaxTotalAmount" else "")

    def party(tag, address):
        address = address or {}
        return "<%s>%s<ram:PostalTradeAddress>%s%s%s%s</ram:PostalTradeAddress></%s>" % (
            tag, text("ram:Name", address.get("name")), text("ram:PostcodeCode", address.get("postalCode")),
            text("ram:LineOne", address.get("street")), text("ram:CityName", address.get("city")),
            text("ram:CountryID", address.get("countryCode")), tag)

    lines = "".join(
        "<ram:IncludedSupplyChainTradeLineItem>"
        "<ram:AssociatedDocumentLineDocument>%s</ram:AssociatedDocumentLineDocument>"
        "<ram:SpecifiedTradeProduct>%s</ram:SpecifiedTradeProduct>"
        "<ram:SpecifiedLineTradeAgreement><ram:NetPriceProductTradePrice>%s</ram:NetPriceProductTradePrice></ram:SpecifiedLineTradeAgreement>"
        "<ram:SpecifiedLineTradeDelivery>%s</ram:SpecifiedLineTradeDelivery>"
        "<ram:SpecifiedLineTradeSettlement><ram:ApplicableTradeTax><ram:TypeCode>VAT</ram:TypeCode>%s%s</ram:ApplicableTradeTax>"
        "<ram:SpecifiedTradeSettlementLineMonetarySummation>%s</ram:SpecifiedTradeSettlementLineMonetarySummation>"
        "</ram:SpecifiedLineTradeSettlement></ram:IncludedSupplyChainTradeLineItem>" % (
            text("ram:LineID", line.get("id")), text("ram:Name", line.get("description")),
            text("ram:ChargeAmount", line.get("unitPrice")),
            text("ram:BilledQuantity", line.get("quantity"), ' unitCode="%s"' % escape(line.get("unitCode") or "")),
            text("ram:CategoryCode", line.get("vatCategory")), text("ram:RateApplicablePercent", line.get("vatRate")),
            text("ram:LineTotalAmount", line.get("netAmount")))
        for line in body.get("lines") or [])
    return (
        '<?xml version="1.0" encoding="UTF-8"?>'
        '<rsm:CrossIndustryInvoice xmlns:rsm="urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100"'
        ' xmlns:ram="urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:100"'
        ' xmlns:udt="urn:un:unece:uncefact:data:standard:UnqualifiedDataType:100">'
        "<rsm:ExchangedDocumentContext>"
        "<ram:BusinessProcessSpecifiedDocumentContextParameter>%s</ram:BusinessProcessSpecifiedDocumentContextParameter>"
        "<ram:GuidelineSpecifiedDocumentContextParameter>%s</ram:GuidelineSpecifiedDocumentContextParameter>"
        "</rsm:ExchangedDocumentContext>"
        "<rsm:ExchangedDocument>%s%s<ram:IssueDateTime>%s</ram:IssueDateTime></rsm:ExchangedDocument>"
        "<rsm:SupplyChainTradeTransaction>%s"
        "<ram:ApplicableHeaderTradeAgreement>%s%s%s</ram:ApplicableHeaderTradeAgreement>"
        "<ram:ApplicableHeaderTradeDelivery/>"
        "<ram:ApplicableHeaderTradeSettlement>%s"
        "<ram:SpecifiedTradeSettlementHeaderMonetarySummation>%s%s%s%s%s</ram:SpecifiedTradeSettlementHeaderMonetarySummation>"
        "</ram:ApplicableHeaderTradeSettlement></rsm:SupplyChainTradeTransaction></rsm:CrossIndustryInvoice>" % (
            text("ram:ID", document.get("businessProcess")), text("ram:ID", document.get("specificationId")),
            text("ram:ID", body.get("invoiceNumber")), text("ram:TypeCode", body.get("documentCode")),
            text("udt:DateTimeString", (body.get("invoiceDate") or "").replace("-", ""), ' format="102"'),
            lines,
            text("ram:BuyerReference", body.get("exchangeRate")),
            party("ram:SellerTradeParty", body.get("seller")), party("ram:BuyerTradeParty", body.get("buyer")),
            text("ram:InvoiceCurrencyCode", currency),
            amount("ram:LineTotalAmount", totals.get("taxExclusiveAmount")),
            amount("ram:TaxBasisTotalAmount", totals.get("taxTotal")),
            amount("ram:TaxTotalAmount", totals.get("taxInclusiveAmount")),
            amount("ram:GrandTotalAmount", totals.get("payableRounding")),
            amount("ram:DuePayableAmount", totals.get("payableAmount"))))


def zugferd(document):
    source, output = document["sourceFileName"], document.get("sourceFormat")
    if not output:
        fail("The request names no output PDF.")
    with tempfile.TemporaryDirectory() as work:
        xml_path = os.path.join(work, "factur-x.xml")
        with open(xml_path, "w", encoding="utf-8") as handle:
            handle.write(cii(document))
        result = subprocess.run(["qpdf", source, "--add-attachment", xml_path, "--mimetype=text/xml",
                                 "--description=Factur-X/ZUGFeRD invoice", "--", output],
                                capture_output=True, text=True)
    if result.returncode not in (0, 3) or not os.path.isfile(output):
        fail("qpdf could not embed the invoice: " + result.stderr.strip())
    answer({"ok": True, "type": VERSION, "outputPath": output})


# ---- payment statement ------------------------------------------------------------------------

def statement_lines(statement):
    """The statement's text in the order and form the program checks it against
    (LANLARIO.Application.InvoicePaymentStatementText.Body): German labels, dd.MM.yyyy dates, decimal commas."""
    currency = statement.get("currency") or ""

    def date(value):
        year, month, day = value.split("-")
        return "%s.%s.%s" % (day, month, year)

    def money(value):
        return str(value).replace(".", ",") + " " + currency

    def fixed(value):
        return str(Decimal(value).quantize(Decimal("0.01"), rounding=ROUND_HALF_UP))

    def display_month(value):
        return value[5:] + "." + value[:4] if re.fullmatch(r"\d{4}\.\d{2}", value) else value

    lines = ["Rechnungsnummer: %s" % statement.get("invoiceNumber"),
             "Rechnungsdatum: %s" % date(statement["invoiceDate"]),
             "Erbracht/ausgestellt von: %s" % statement.get("sellerName"),
             "An: %s" % statement.get("buyerName"),
             "Bereits nachweisbar bezahlt",
             "Debitbetrag netto: %s" % money(statement["netAmount"]),
             "Debitbetrag Steuer: %s" % money(statement["taxAmount"]),
             "Debitbetrag gesamt: %s" % money(statement["grossAmount"]),
             "Positionen:"]
    net = tax = Decimal(0)
    for number, receipt in enumerate(statement.get("payments") or [], 1):
        lines.append("Zahlung %d" % number)
        for label, key in (("Rechnung", "invoiceNumber"), ("Rechnungsdatum", "invoiceDate"),
                           ("Zahlungsdatum", "paymentDate"), ("Zahlungsmonat", "paymentMonth"),
                           ("Beleg", "receiptReference")):
            value = receipt.get(key)
            if value is not None:
                value = date(value) if key.endswith("Date") else value
                value = display_month(value) + " (Monatsschl\u00fcssel)" if key == "paymentMonth" else value
                lines.append("%s: %s" % (label, value))
        for position, allocation in enumerate(receipt.get("allocations") or [], 1):
            rate = allocation.get("vatRate")
            lines.append("%d. Steuersatz %s%s" % (position, allocation.get("vatCategory"),
                                                  "" if rate is None else ", Prozentsatz " + rate.replace(".", ",") + " %"))
            lines.append("Debitbetrag netto: %s, Steuerwert hierzu: %s, Summe f\u00fcr diese MwSt.-Position: %s" % (
                money(allocation["netAmount"]), money(allocation["taxAmount"]), money(allocation["grossAmount"])))
            if allocation.get("exemptionReason") is not None:
                lines.append("Grund f\u00fcr die Befreiung von der Mehrwertsteuer: %s" % allocation["exemptionReason"])
            if allocation.get("exemptionReasonCode") is not None:
                lines.append("Code f\u00fcr den Grund f\u00fcr die Befreiung von der Steuer: %s" % allocation["exemptionReasonCode"])
            net += Decimal(allocation["netAmount"])
            tax += Decimal(allocation["taxAmount"])
    lines += ["Weniger vorliegender verbuchter Zahlungseingang:",
              "Bereits gezahlt: %s" % money(statement["prepaidAmount"]),
              "Summe netto: %s" % money(fixed(-net)),
              "Summe MwSt.: %s" % money(fixed(-tax)),
              "Zu von den Zahlungseing\u00e4ngen mitverrechnetender Postensumme netto: %s" % money(fixed(Decimal(statement["netAmount"]) - net)),
              "Zu von den Zahlungseing\u00e4ngen mitverrechnetender Postensumme Mehrwertsteuer: %s" % money(fixed(Decimal(statement["taxAmount"]) - tax))]
    if statement.get("roundingAmount") is not None:
        lines.append("Rundungsbetrag: %s" % money(statement["roundingAmount"]))
    lines += ["Summe (Endbetrag inkl. Mehrwertsteuer): %s" % money(statement["payableAmount"]),
              "Kein Abzug von gew\u00e4hrten Skonti."]
    return lines


def text_pdf(lines):
    """A plain PDF with one text line per entry, 48 lines a page from y=780, Helvetica in
    WinAnsiEncoding, so the text stays inside the 40..796 pt band the program reads."""
    pages = [lines[i:i + 48] for i in range(0, len(lines), 48)] or [[]]
    objects = [b"<</Type/Catalog/Pages 2 0 R>>", None,
               b"<</Type/Font/Subtype/Type1/BaseFont/Helvetica/Encoding/WinAnsiEncoding>>"]
    kids = []
    for page in pages:
        def literal(line):
            data = line.encode("cp1252", "replace")
            return b"(" + data.replace(b"\\", b"\\\\").replace(b"(", b"\\(").replace(b")", b"\\)") + b")"
        stream = b"BT /F1 10 Tf 50 780 Td 14 TL " + b" ".join(literal(line) + b" '" for line in page) + b" ET"
        objects.append(b"<</Length %d>>stream\n%s\nendstream" % (len(stream), stream))
        objects.append(b"<</Type/Page/Parent 2 0 R/MediaBox[0 0 595 842]/Resources<</Font<</F1 3 0 R>>>>/Contents %d 0 R>>" % len(objects))
        kids.append(b"%d 0 R" % len(objects))
    objects[1] = b"<</Type/Pages/Kids[%s]/Count %d>>" % (b" ".join(kids), len(kids))
    out = bytearray(b"%PDF-1.4\n")
    offsets = []
    for number, body in enumerate(objects, 1):
        offsets.append(len(out))
        out += b"%d 0 obj\n%s\nendobj\n" % (number, body)
    xref = len(out)
    out += b"xref\n0 %d\n0000000000 65535 f \n" % (len(objects) + 1)
    out += b"".join(b"%010d 00000 n \n" % offset for offset in offsets)
    out += b"trailer\n<</Size %d/Root 1 0 R>>\nstartxref\n%d\n%%%%EOF\n" % (len(objects) + 1, xref)
    return bytes(out)


def statement(document):
    output = document["sourceFileName"]
    with open(output, "wb") as handle:
        handle.write(text_pdf(statement_lines(document["statement"])))
    answer({"ok": True, "type": VERSION, "outputPath": output})


def main():
    scenarios = sys.argv[1] if len(sys.argv) > 1 else os.path.join(HERE, "scenarios.json")
    line = sys.stdin.readline()
    permit_requested = line.startswith(READY)
    if permit_requested:
        sys.stdout.write(json.dumps({"nonce": secrets.token_hex(32)}) + "\n")
        sys.stdout.flush()
        permit = sys.stdin.readline().rstrip("\n")
        if not (permit.startswith(PERMIT) and permit.endswith(PERMIT_END)):
            fail("The permit line is malformed.")
        line = sys.stdin.readline()
    try:
        request = json.loads(line)
    except ValueError:
        fail("The request line is not JSON.")
    if permit_requested:
        fail("The stand-in worker cannot verify a permit.")
    try:
        if "action" in request:
            validate(request, scenarios)
        elif "body" in request:
            zugferd(request)
        elif "statement" in request:
            statement(request)
        else:
            fail("Unknown request.")
    except (OSError, ValueError, KeyError) as error:
        fail("%s: %s" % (type(error).__name__, error))


if __name__ == "__main__":
    main()
