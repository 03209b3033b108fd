<?xml version="1.0" encoding="UTF-8"?>
<!-- Business rules of EN 16931 for the Cross Industry Invoice, as an XSLT 1.0 transform whose output has the form of
     Schematron's SVRL report: each rule that does not hold gives an svrl:failed-assert with its svrl:text. The code
     lists of ZUGFeRD2_EN16931_codedb.xml are carried here, as the transform is loaded without a base URI. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
                xmlns:svrl="http://purl.oclc.org/dsdl/svrl"
                xmlns:rsm="urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100"
                xmlns:ram="urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:100"
                xmlns:udt="urn:un:unece:uncefact:data:standard:UnqualifiedDataType:100">
  <xsl:output method="xml" indent="yes"/>

  <xsl:variable name="ISO4217" select="' AED AFN ALL AMD AOA ARS AUD AWG AZN BAM BBD BDT BHD BIF BMD BND BOB BOV BRL BSD BTN BWP BYN BZD CAD CDF CHE CHF CHW CLF CLP CNY COP COU CRC CUP CVE CZK DJF DKK DOP DZD EGP ERN ETB EUR FJD FKP GBP GEL GHS GIP GMD GNF GTQ GYD HKD HNL HTG HUF IDR ILS INR IQD IRR ISK JMD JOD JPY KES KGS KHR KMF KPW KRW KWD KYD KZT LAK LBP LKR LRD LSL LYD MAD MDL MGA MKD MMK MNT MOP MRU MUR MVR MWK MXN MXV MYR MZN NAD NGN NIO NOK NPR NZD OMR PAB PEN PGK PHP PKR PLN PYG QAR RON RSD RUB RWF SAR SBD SCR SDG SEK SGD SHP SLE SOS SRD SSP STN SVC SYP SZL THB TJS TMT TND TOP TRY TTD TWD TZS UAH UGX USD USN UYI UYU UYW UZS VED VES VND VUV WST XAD XAF XAG XAU XBA XBB XBC XBD XCD XCG XDR XOF XPD XPF XPT XSU XTS XUA XXX YER ZAR ZMW ZWG '"/>
  <xsl:variable name="UNTDID1001" select="' 71 80 81 82 83 84 130 202 203 204 211 261 262 295 296 308 325 326 380 381 383 384 385 386 387 388 389 390 393 394 395 456 457 527 575 623 633 751 780 935 '"/>
  <xsl:variable name="UNCL5305" select="' AE E G K L M O S Z '"/>

  <xsl:template match="/">
    <svrl:schematron-output title="EN 16931 business rules for CII">
      <xsl:apply-templates select="rsm:CrossIndustryInvoice"/>
    </svrl:schematron-output>
  </xsl:template>

  <xsl:template name="assert">
    <xsl:param name="id"/>
    <xsl:param name="test"/>
    <xsl:param name="location"/>
    <xsl:param name="text"/>
    <xsl:if test="not($test)">
      <svrl:failed-assert id="{$id}" flag="fatal" location="{$location}">
        <svrl:text>[<xsl:value-of select="$id"/>]-<xsl:value-of select="$text"/></svrl:text>
      </svrl:failed-assert>
    </xsl:if>
  </xsl:template>

  <xsl:template match="rsm:CrossIndustryInvoice">
    <xsl:variable name="document" select="rsm:ExchangedDocument"/>
    <xsl:variable name="transaction" select="rsm:SupplyChainTradeTransaction"/>
    <xsl:variable name="agreement" select="$transaction/ram:ApplicableHeaderTradeAgreement"/>
    <xsl:variable name="settlement" select="$transaction/ram:ApplicableHeaderTradeSettlement"/>
    <xsl:variable name="totals" select="$settlement/ram:SpecifiedTradeSettlementHeaderMonetarySummation"/>
    <xsl:variable name="currency" select="normalize-space($settlement/ram:InvoiceCurrencyCode)"/>
    <xsl:variable name="typeCode" select="normalize-space($document/ram:TypeCode)"/>
    <svrl:fired-rule context="/rsm:CrossIndustryInvoice"/>

    <xsl:call-template name="assert">
      <xsl:with-param name="id" select="'BR-01'"/>
      <xsl:with-param name="test" select="normalize-space(rsm:ExchangedDocumentContext/ram:GuidelineSpecifiedDocumentContextParameter/ram:ID) != ''"/>
      <xsl:with-param name="location" select="'/rsm:CrossIndustryInvoice/rsm:ExchangedDocumentContext'"/>
      <xsl:with-param name="text" select="'An Invoice shall have a Specification identifier (BT-24).'"/>
    </xsl:call-template>
    <xsl:call-template name="assert">
      <xsl:with-param name="id" select="'BR-02'"/>
      <xsl:with-param name="test" select="normalize-space($document/ram:ID) != ''"/>
      <xsl:with-param name="location" select="'/rsm:CrossIndustryInvoice/rsm:ExchangedDocument'"/>
      <xsl:with-param name="text" select="'An Invoice shall have an Invoice number (BT-1).'"/>
    </xsl:call-template>
    <xsl:call-template name="assert">
      <xsl:with-param name="id" select="'BR-03'"/>
      <xsl:with-param name="test" select="normalize-space($document/ram:IssueDateTime/udt:DateTimeString) != ''"/>
      <xsl:with-param name="location" select="'/rsm:CrossIndustryInvoice/rsm:ExchangedDocument'"/>
      <xsl:with-param name="text" select="'An Invoice shall have an Invoice issue date (BT-2).'"/>
    </xsl:call-template>
    <xsl:call-template name="assert">
      <xsl:with-param name="id" select="'BR-04'"/>
      <xsl:with-param name="test" select="$typeCode != '' and contains($UNTDID1001, concat(' ', $typeCode, ' '))"/>
      <xsl:with-param name="location" select="'/rsm:CrossIndustryInvoice/rsm:ExchangedDocument/ram:TypeCode'"/>
      <xsl:with-param name="text" select="'An Invoice shall have an Invoice type code (BT-3) from the UNTDID 1001 list.'"/>
    </xsl:call-template>
    <xsl:call-template name="assert">
      <xsl:with-param name="id" select="'BR-05'"/>
      <xsl:with-param name="test" select="$currency != '' and contains($ISO4217, concat(' ', $currency, ' '))"/>
      <xsl:with-param name="location" select="'/rsm:CrossIndustryInvoice/rsm:SupplyChainTradeTransaction/ram:ApplicableHeaderTradeSettlement'"/>
      <xsl:with-param name="text" select="'An Invoice shall have an Invoice currency code (BT-5) from the ISO 4217 list.'"/>
    </xsl:call-template>
    <xsl:call-template name="assert">
      <xsl:with-param name="id" select="'BR-06'"/>
      <xsl:with-param name="test" select="normalize-space($agreement/ram:SellerTradeParty/ram:Name) != ''"/>
      <xsl:with-param name="location" select="'/rsm:CrossIndustryInvoice/rsm:SupplyChainTradeTransaction/ram:ApplicableHeaderTradeAgreement/ram:SellerTradeParty'"/>
      <xsl:with-param name="text" select="'An Invoice shall contain the Seller name (BT-27).'"/>
    </xsl:call-template>
    <xsl:call-template name="assert">
      <xsl:with-param name="id" select="'BR-07'"/>
      <xsl:with-param name="test" select="normalize-space($agreement/ram:BuyerTradeParty/ram:Name) != ''"/>
      <xsl:with-param name="location" select="'/rsm:CrossIndustryInvoice/rsm:SupplyChainTradeTransaction/ram:ApplicableHeaderTradeAgreement/ram:BuyerTradeParty'"/>
      <xsl:with-param name="text" select="'An Invoice shall contain the Buyer name (BT-44).'"/>
    </xsl:call-template>
    <xsl:call-template name="assert">
      <xsl:with-param name="id" select="'BR-16'"/>
      <xsl:with-param name="test" select="count($transaction/ram:IncludedSupplyChainTradeLineItem) &gt; 0"/>
      <xsl:with-param name="location" select="'/rsm:CrossIndustryInvoice/rsm:SupplyChainTradeTransaction'"/>
      <xsl:with-param name="text" select="'An Invoice shall have at least one Invoice line (BG-25).'"/>
    </xsl:call-template>
    <xsl:call-template name="assert">
      <xsl:with-param name="id" select="'BR-CO-10'"/>
      <xsl:with-param name="test" select="round(100 * number($totals/ram:LineTotalAmount)) = round(100 * sum($transaction/ram:IncludedSupplyChainTradeLineItem/ram:SpecifiedLineTradeSettlement/ram:SpecifiedTradeSettlementLineMonetarySummation/ram:LineTotalAmount))"/>
      <xsl:with-param name="location" select="'/rsm:CrossIndustryInvoice/rsm:SupplyChainTradeTransaction/ram:ApplicableHeaderTradeSettlement/ram:SpecifiedTradeSettlementHeaderMonetarySummation'"/>
      <xsl:with-param name="text" select="'Sum of Invoice line net amount (BT-106) = Σ Invoice line net amount (BT-131).'"/>
    </xsl:call-template>
    <xsl:call-template name="assert">
      <xsl:with-param name="id" select="'BR-CO-15'"/>
      <xsl:with-param name="test" select="round(100 * number($totals/ram:GrandTotalAmount)) = round(100 * (number($totals/ram:TaxBasisTotalAmount) + sum($totals/ram:TaxTotalAmount[@currencyID = $currency or not(@currencyID)])))"/>
      <xsl:with-param name="location" select="'/rsm:CrossIndustryInvoice/rsm:SupplyChainTradeTransaction/ram:ApplicableHeaderTradeSettlement/ram:SpecifiedTradeSettlementHeaderMonetarySummation'"/>
      <xsl:with-param name="text" select="'Invoice total amount with VAT (BT-112) = Invoice total amount without VAT (BT-109) + Invoice total VAT amount (BT-110).'"/>
    </xsl:call-template>
    <xsl:for-each select="$settlement/ram:ApplicableTradeTax | $transaction/ram:IncludedSupplyChainTradeLineItem/ram:SpecifiedLineTradeSettlement/ram:ApplicableTradeTax">
      <xsl:call-template name="assert">
        <xsl:with-param name="id" select="'BR-CL-18'"/>
        <xsl:with-param name="test" select="contains($UNCL5305, concat(' ', normalize-space(ram:CategoryCode), ' '))"/>
        <xsl:with-param name="location" select="'ram:ApplicableTradeTax/ram:CategoryCode'"/>
        <xsl:with-param name="text" select="'Invoiced item VAT category code MUST be coded using UNCL5305 code list.'"/>
      </xsl:call-template>
    </xsl:for-each>
  </xsl:template>
</xsl:stylesheet>
